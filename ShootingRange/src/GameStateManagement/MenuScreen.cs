/*
 * Base class for menu screens. Derived classes fill MenuEntries; this class moves the selection up
 * and down, wrapping around and skipping disabled entries, and routes select and cancel to
 * OnSelectEntry and OnCancel. Update tells each entry whether it is selected, and Draw stacks the
 * entries downward from (100,150) by each entry's height. During transitions the menu slides
 * sideways and the title slides up.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BulletEngine;
#endregion

namespace GameStateManagement
{
    abstract class MenuScreen : GameScreen
    {
        #region Fields

        List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Starts at 0 whether or not the first entry is enabled.
        /// </summary>
        int selectedEntry = 0;
        string menuTitle;

        #endregion

        #region Properties


        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        /// <summary>
        /// Get currently selected entry
        /// </summary>
        protected int SelectedEntry
        {
            get { return selectedEntry; }
            set
            {
                // Only the upper bound is checked, and an index at or past Count throws; Enabled
                // is not checked.
                if (value >= menuEntries.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }

                selectedEntry = value;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        #endregion

        #region Handle Input
        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Move to the previous menu entry?
            if ( input.IsMenuUp(ControllingPlayer) )
            {
                // Always moves at least once and wraps from 0 to the last entry; it loops until it
                // reaches an enabled entry, so the list must be non-empty and hold at least one
                // enabled entry.
                MenuEntry previousMenuEntry = null;
                do
                {
                    selectedEntry--;
                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;

                    previousMenuEntry = menuEntries[selectedEntry];
                } while (!previousMenuEntry.Enabled);

            }

            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer))
            {
                MenuEntry nextMenuEntry = null;
                do
                {
                    selectedEntry++;
                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;

                    nextMenuEntry = menuEntries[selectedEntry];
                } while (!nextMenuEntry.Enabled);
            }

            PlayerIndex playerIndex;

			// Accept or cancel the menu?
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// This handles notifying the selected item in the list
        /// </summary>
        /// <param name="entryIndex"></param>
        /// <param name="playerIndex"></param>
		protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
		{
			// The chosen entry handles the selection itself.
			menuEntries[selectedEntry].OnSelectEntry(playerIndex);
		}

        /// <summary>
        /// Handles a menu cancel request. The default implementation exits the current screen.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Handles a menu cancel request in reaction to a specific user input message.
        /// The default implementation uses the player index and simply calls OnCancel.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        #endregion

        #region Update and Draw
        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(DualGameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // While another screen has focus, no entry is highlighted.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        /// <summary>
        /// Draws the menu entries and the title
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(DualGameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            Vector2 position = new Vector2(100, 150);

            // make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // Example: TransitionPosition 0.5 gives an offset of 0.25, so the menu sits 64 pixels
            // left while transitioning on and 128 pixels right while transitioning off.
            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // draw each entry in the menu
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                if (menuEntry.Enabled)
					menuEntry.Draw(this, position, isSelected, gameTime);

                // The position advances even for disabled entries, so a hidden entry still takes
                // up its height.
                position.Y += menuEntry.GetHeight(this);
            }

            // Draw the title text, sliding it up during transitions.
            Vector2 titlePosition = new Vector2(426, 80);
            // Half the measured size used as origin centres the title on (426,80); the colour is
            // scaled by TransitionAlpha/255 to fade with the transition.
            Vector2 origin = font.MeasureString(menuTitle) / 2;
            Color color = new Color(192, 192, 192, 255) * (TransitionAlpha / 255f);
            float scale = 1.25f;

            // Example: an offset of 0.25 lifts the title 25 pixels.
            titlePosition.Y -= transitionOffset * 100;

			spriteBatch.DrawString(font, menuTitle, titlePosition, color, 0,
                origin, scale, SpriteEffects.None, 0);

            spriteBatch.End();
        }

        #endregion
    }
}
