/*
 * Pops up a briefing text in a light blue box centred in the title-safe area, with an A/OK prompt
 * at the bottom, and closes when the menu select input arrives.
 */
using BulletEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShootingRange
{
    class GameplayBriefingScreen : GameStateManagement.GameScreen
    {
        /// <summary>
        /// Measured once in the constructor because the text never changes; Draw uses the size to
        /// centre the text and to size the box.
        /// </summary>
        string m_BriefingText;

        Vector2 m_TextSize;

        public GameplayBriefingScreen(string briefingText)
        {
            IsPopup = true;
            m_BriefingText = briefingText;
            m_TextSize = GameShell.MeasureText(m_BriefingText);
        }

        public override void HandleInput(GameStateManagement.InputState input)
        {
            PlayerIndex playerIndex;

            // Select closes the screen; the base input handling still runs afterwards in either
            // case.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
            base.HandleInput(input);
        }

        public override void Draw(DualGameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            Color fillColor = Color.LightBlue;
            Color inkColor = Color.Black;
            int wMargin = 4;
            // Extra height below the text, twice the height of one line of "OK", leaving room for
            // the OK prompt at the bottom of the box.
            int hMargin = 2 * (int)GameShell.MeasureText("OK").Y;

            Rectangle safeArea = ScreenManager.Game.GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 center = new Vector2((safeArea.Left + safeArea.Right) / 2, (safeArea.Top + safeArea.Bottom) / 2);

            Vector2 textCorner = center - m_TextSize / 2;

            // The box extends 4 pixels beyond the text on the left, right and top, and 4 pixels
            // plus hMargin below it.
            Rectangle backDrop = new Rectangle((int)(textCorner.X - wMargin), (int)(textCorner.Y - wMargin), (int)(m_TextSize.X + 2 * wMargin), (int)(m_TextSize.Y + 2 * wMargin + hMargin));

            GameShell.DrawRect(backDrop, 2, inkColor, fillColor, ScreenManager.SpriteBatch);

            GameShell.DrawJustifiedText(m_BriefingText, textCorner, GameShell.ETextJustify.LeftTop, inkColor, ScreenManager.SpriteBatch);

            // The button glyph is right-justified and " OK" left-justified at this same point, so
            // the pair sits on either side of the box's horizontal centre, 10 pixels above its
            // bottom edge.
            Vector2 okLab = new Vector2((backDrop.Left+backDrop.Right)/2, backDrop.Bottom-10);

            GameShell.DrawButtonText(ButtonText.Buttons.A, okLab,GameShell.ETextJustify.RightBottom,Microsoft.Xna.Framework.Color.White, ScreenManager.SpriteBatch);
            GameShell.DrawJustifiedText(" OK", okLab, GameShell.ETextJustify.LeftBottom, inkColor, ScreenManager.SpriteBatch);

            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
        }



    }
}
