#region File Description
//-----------------------------------------------------------------------------
// CreditsMenuScreen.cs
//
// Credits for the game.
//
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ShootingRange;
using BulletEngine;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// The Credits menu.
    /// </summary>
    /// <remarks>
    /// Note this may be a popup.
    /// </remarks>
    class CreditsMenuScreen : MenuScreen
    {
        string[][] m_ScreenText = new string[][] { new string[2] { "Design", "Jordan Vale" }
                                                                 , new string[2] { "Programming", "Jordan Vale" }
                                                                 , new string[2] { "Sound", "Jordan Vale & Public Domain" }
                                                                 , new string[2] { "Art", "Jordan Vale" }
                                                                 , new string[2] { "Art", "Morgan Reed" }
                                                                 , new string[2] { "Skybox Art", "Casey Lind, aka Driftwood" }
                                                                };
        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditsMenuScreen(bool isPopup)
            : base("Credits")
        {
            // Set the is popup value
            IsPopup = isPopup;
        }

        /// <summary>
        /// Allow us to accept input specific to the Credits screen.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex) ||
                input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }

        }

        /// <summary>
        /// Draws the credits menu.
        /// </summary>
        public override void Draw(DualGameTime gameTime)
        {
            // If we're the topmost menu, want to darken down the screen
            if (IsPopup)
            {
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            }

            // Start draw.
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            Color theColor = Color.White * (TransitionAlpha / 255f);
            Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;

            Vector2 buttonsorigin = new Vector2(100, viewport.TitleSafeArea.Bottom - 60);   // Above lower left
            Vector2 textOrigin = new Vector2(400, 150);   // Instruction start, middle of panel

            Vector2 textsize;
            Vector2 origin = textOrigin;

            // Step through the rest of instructions and position text and control types
            for (int Count = 0; Count < m_ScreenText.Length; ++Count)
            {
                string controlText = m_ScreenText[Count][0];
                string instructionText = m_ScreenText[Count][1];

                Vector2 textoffset = origin + new Vector2(30, 0);

                textsize = ShootingRange.GameShell.DrawJustifiedText(controlText
                            , origin
                            , GameShell.ETextJustify.RightTop
                            , theColor
                            , spriteBatch);

                textsize = ShootingRange.GameShell.DrawJustifiedText(instructionText
                            , textoffset
                            , GameShell.ETextJustify.LeftTop
                            , theColor
                            , spriteBatch);

                origin.Y += textsize.Y;
            }

            origin = buttonsorigin;

            textsize = ShootingRange.GameShell.DrawButtonText(ButtonText.Buttons.B
                , origin
                , GameShell.ETextJustify.LeftBottom
                , theColor
                , spriteBatch);

            origin.X += textsize.X;

            textsize = ShootingRange.GameShell.DrawJustifiedText("Back"
                    , origin
                    , GameShell.ETextJustify.LeftBottom
                    , theColor
                    , spriteBatch);

            // End drawing and our work is done.
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
