/*
 * Shows a paged help text on top of the menu screen base class, where each element of a fixed
 * string array is one page. HandleInput moves a page index up or down within the array bounds, or
 * passes a cancel press to the base class. Draw renders the current page plus a footer with the
 * page number and button hints. The page index is the only state the two methods share. It starts
 * at zero, so the first page is shown when the screen opens.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ShootingRange;
using BulletEngine;

namespace GameStateManagement
{
    class HowToPlayScreen : MenuScreen
    {
        /// <summary>
        /// Zero-based index into m_ScreenText of the page being shown; HandleInput keeps it between
        /// 0 and Length - 1, which is 0 to 3 for the four pages.
        /// </summary>
        private int m_CurrentScreen;

        /// <summary>
        /// Each element is one whole page, drawn as-is with its embedded line breaks; adding or
        /// removing an element changes the page count in the footer and the clamp limits with no
        /// other change needed.
        /// </summary>
        private String[] m_ScreenText =
        {
            "Introduction:\n"  +
            "This game attempts to simulate the challenge of target rifle shooting, using a novel\n" +
            "control scheme and realistic ballistic simulation. We hope this realistic experience\n" +
            "will provide an entertaining challenge.\n\n" +
            "The trigger on a rifle must be pulled carefully to keep a steady aim. The rifle must also\n" +
            "be held tight and steady to keep it on target while the trigger is gently squeezed.\n" +
            "If you pull too quickly on the trigger, the aim of the rifle will be impacted.\n\n" +
            "Controls for Shooting:\n" +
            "Use the left shoulder button to enter Scope View, and left trigger to focus/zoom.\n"  +
            "To steady your breathing: Press in with the right thumbstick.\n" +
            "To steady your grip: Move the right thumbstick into the donut-shaped sweet spot.\n" +
            "To fire: Pull gently and slowly on the right trigger, until the rifle fires.\n" +
            "Controls can be reversed for left-handed shooters in the options.\n",
            //-------------
            "Ballistics:\n" +
            "Bullets do not travel in a straight line, they begin falling the instant they exit\n" +
            "the barrel of a gun. Over short distances, the deviation from the aiming point is\n" +
            "relatively small, but at long ranges your aim must be adjusted to compensate.\n\n" +
            "This game does most of the hard work for you - it computes the ideal trajectory of a\n" +
            "bullet and reports a drop table indicating the amount of scope adjustment needed for \n"+
            "various distances, both for drop and windage. You simply need to know the distance to\n"+
            "the target, and perhaps do a bit of estimation if the target distance doesn't exactly\n" +
            "match an entry in the drop table.\n\n" +
            "Controls for Drop Table and Scope:\n" +
            "To access the drop table: Hold the Y button.\n" +
            "To adjust your scope windage and elevation: Use the D-Pad.\n" +
            "All measurements are reported in milliradians (approx 3 mRad per MOA).\n" +
            "Adjust the scope in the direction you want the bullet impact to move.\n",
            //-------------
            "Game Modes:\n\n" +
            "Time Attack:\n" +
            "You have 60 seconds and 10 cartridges. Hit the target as accurately as possible.\n" +
            "You score points for the ring inside which each bullet hits.\n" +
            "Recommended Rifles: M24, M110\n\n" +
            "Zombie Horde:\n" +
            "Shoot zombie targets in the head to destroy them, survive as long as possible.\n" +
            "Zombie targets appear in waves - each wave has more zombies, and they move faster too.\n" +
            "Recommended Rifles: AR-15, M110\n",
            //-------------
            "Game Modes:\n\n" +
            "Rifle Golf:\n" +
            "Hit all 5 targets within the 10-ring using as little ammunition as possible.\n" +
            "Estimate the range to each target using the scope reticle. The distance between the \n" +
            "center of two adjacent \"dots\" in a mil-dot reticle is 1 milliradian, and the distance\n" +
            "between the inside edges is 0.8 mRad. The hashes at the edge of the mil-dot reticle are\n" +
            "spaced by 0.2 mRad.\n" +
            "To use the range estimator: Hold the B button. Adjust the measurement with the D-Pad.\n" +
            "Recommended Rifles: M24, M110, AWSM, AR-50\n\n" +
            "Difficulties:\n" +
            "Beginner: right stick grip requirement is removed, target distance is short-range\n" +
            "Easy: right stick grip requirement is enabled, target distance is medium-range\n"+
            "Medium: slight wind is introduced, target distance may increase\n" +
            "Hard: strong wind is introduced, target distance may increase farther\n",
        };


        /// <summary>
        /// isPopup decides whether Draw darkens the screens beneath before drawing the help text.
        /// </summary>
        public HowToPlayScreen(bool isPopup)
            : base("How to Play")
        {
            IsPopup = isPopup;
        }


        /// <summary>
        /// Overrides the menu input handling without calling the base, so menu up and down turn
        /// pages here rather than moving through menu entries. The checks form an else-if chain, so
        /// at most one action happens per frame and a down press wins over up or cancel.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuDown(ControllingPlayer))
            {
                m_CurrentScreen++;
                // Clamps rather than wraps: pressing down on the last page (index 3) leaves the
                // index at 3.
                if (m_CurrentScreen >= m_ScreenText.Length)
                {
                    m_CurrentScreen = m_ScreenText.Length - 1;
                }
            }
            else
                if (input.IsMenuUp(ControllingPlayer))
                {
                    m_CurrentScreen--;
                    // Likewise, pressing up on the first page stays at 0 instead of wrapping to
                    // the last page.
                    if (m_CurrentScreen < 0)
                    {
                        m_CurrentScreen = 0;
                    }
                }
                else
                    if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                    {
                        // playerIndex is the player the input helper reports as having pressed
                        // cancel, and it is passed on to the base class's cancel handling.
                        OnCancel(playerIndex);
                    }
        }

        public override void Draw(DualGameTime gameTime)
        {
            if(IsPopup)
            {
                // Only a popup darkens the screens drawn beneath it, by two thirds of the current
                // transition alpha, so the darkening fades in and out with the screen.
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            }

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Scales white by the transition alpha mapped to 0..1, so the text fades with the
            // screen; an alpha of 255 gives fully opaque text.
            Color color = Color.White * (TransitionAlpha / 255f);

            Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;
            
            Vector2 textPosition = new Vector2(100.0f, 150.0f);
            // Page text starts at a fixed offset from the top-left; the footer baseline sits 60
            // pixels above the bottom of the title-safe area so it stays inside the region that
            // displays are expected to show.
            Vector2 pagePosition = new Vector2(100, viewport.TitleSafeArea.Bottom - 60);
            String curText;

            // Guards the array index; if the check fails no page text is drawn, but the footer
            // still is.
            if ((m_CurrentScreen >= 0) && (m_CurrentScreen < m_ScreenText.Length))
                {
                    curText = m_ScreenText[m_CurrentScreen];
                    ShootingRange.GameShell.DrawJustifiedText(curText, textPosition, ShootingRange.GameShell.ETextJustify.LeftTop, color, spriteBatch);
                }

            Vector2 size;
            Vector2 p = pagePosition;
            // Shown one-based, so index 0 reads "Page 1 / 4".
            string pageStr =  String.Format("Page {0} / {1}", 1+m_CurrentScreen, m_ScreenText.Length);
            // Each draw call returns the size of what it drew, and that width advances p.X so the
            // next piece starts right after it. Extra gaps of 50 and 100 pixels separate the page
            // number, the navigation hint and the back hint, and all pieces share left-bottom
            // justification so they sit on one baseline.
            size = GameShell.DrawJustifiedText(pageStr, p, ShootingRange.GameShell.ETextJustify.LeftBottom, color,spriteBatch);
                p.X += size.X + 50.0f;
            size = GameShell.DrawButtonText(ButtonText.Buttons.DirectionalPad, p, ShootingRange.GameShell.ETextJustify.LeftBottom, color,spriteBatch);
                p.X += size.X;
            size = GameShell.DrawButtonText(ButtonText.Buttons.LeftThumbstick, p, ShootingRange.GameShell.ETextJustify.LeftBottom, color,spriteBatch);
                p.X += size.X;
            size = GameShell.DrawJustifiedText("Next Page / Prev Page", p, ShootingRange.GameShell.ETextJustify.LeftBottom, color,spriteBatch);
                p.X += size.X + 100.0f;
            size = GameShell.DrawButtonText(ButtonText.Buttons.B, p, ShootingRange.GameShell.ETextJustify.LeftBottom, color,spriteBatch);
                 p.X += size.X;
            size = GameShell.DrawJustifiedText("Back", p, ShootingRange.GameShell.ETextJustify.LeftBottom, color,spriteBatch);
            
            spriteBatch.End();

            // The base draw runs after this batch has ended, so whatever the menu base draws
            // appears on top of the help text.
            base.Draw(gameTime);
        }
    }
}
