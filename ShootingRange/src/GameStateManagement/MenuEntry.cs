/*
 * Holds one menu line's text, its enabled and locked flags, and a selection fade between 0 and 1.
 * Each frame the owning screen calls Update, which moves the fade toward 1 when the entry is
 * selected and toward 0 otherwise. Draw renders the text in a colour picked from the lock and
 * selection state, dimmed by the screen's transition. OnSelectEntry raises Selected with the
 * choosing player's index unless the entry is locked, and GetHeight reports one font line.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BulletEngine;

namespace GameStateManagement
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    internal class MenuEntry
    {
        /// <summary>
        /// The text rendered for this entry.
        /// </summary>
        string text;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;

        /// <summary>
        /// Whether the entry is enabled.
        /// </summary>
        bool enabled;

        /// <summary>
        /// Entry cannot be selected, but is still visible (greyed-out).
        /// </summary>
        bool locked;


        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text { get { return text; } set { text = value; } }

        /// <summary>
        /// Enabled is only stored here; nothing in this class reads it.
        /// </summary>
        public bool Enabled { get { return enabled; } set { enabled = value; } }

        /// <summary>
        /// Locked is read by OnSelectEntry, to block selection, and by Draw, to pick grey or brown
        /// colours.
        /// </summary>
        public bool Locked { get { return locked; } set { locked = value; } }


        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;


        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            // A locked entry, or one with no handlers, ignores the selection without raising
            // anything.
            if ((Selected != null) && (!Locked))
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }


        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            // New entries start enabled and unlocked, with selectionFade at its default of 0.
            this.text = text;
            this.enabled = true;
            this.locked = false;
        }

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected,
                                                      DualGameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedRealTime.TotalSeconds * 4;

            // At 4 units per real second a full fade takes 0.25 s; at 60 fps each frame moves it
            // by about 0.067, clamped to 0–1.
            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }


        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position,
                                 bool isSelected, DualGameTime gameTime)
        {
            // Draw the selected entry in yellow, otherwise white.
            // Locked entries show Brown when selected and Gray otherwise; unlocked entries show
            // Yellow or White.
            Color lockedColour = (isSelected) ? Color.Brown : Color.Gray;
            Color highlightColour = (isSelected) ? Color.Yellow : Color.White;

            // The chosen colour is then multiplied by TransitionAlpha/255, so a value of 128 draws
            // it at about half strength.
            Color color = (Locked) ? lockedColour : highlightColour;

            float pulsate = 0;

            float scale = 1 + pulsate * 0.05f * selectionFade;

            // Modify the alpha to fade text out during transitions.
            color *= screen.TransitionAlpha / 255f;

            // Draw text, centered on the middle of each line.
            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = screenManager.Font;

            // The origin is half a line down, so position marks the left edge at the text's
            // vertical middle.
            Vector2 origin = new Vector2(0, font.LineSpacing / 2);

            // Draw the actual text
            spriteBatch.DrawString(font, text, position, color,
                                   0, origin, scale, SpriteEffects.None, 0);
        }


        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            // Each entry takes exactly one font line, matching the single line Draw renders.
            return screen.ScreenManager.Font.LineSpacing;
        }
    }
}
