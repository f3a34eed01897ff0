/*
 * Moves between the menus and the game: Load makes every current screen exit, and once they
 * are all gone the loading screen adds the screens it was given and removes itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BulletEngine;

namespace GameStateManagement
{
    class LoadingScreen : GameScreen
    {
        bool loadingIsSlow;
        bool otherScreensAreGone;
        GameScreen[] screensToLoad;

        private LoadingScreen(bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;
        }

        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, screensToLoad), controllingPlayer);
        }

        public override void Update(DualGameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);
                foreach (GameScreen screen in screensToLoad)
                    ScreenManager.AddScreen(screen, ControllingPlayer);
            }
        }

        /// <summary>
        /// The loading screen is drawn alone once the others are gone; the screens are loaded
        /// after one frame of it is shown.
        /// </summary>
        public override void Draw(DualGameTime gameTime)
        {
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
                otherScreensAreGone = true;

            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;
                Vector2 textSize = ScreenManager.Font.MeasureString("Loading...");
                spriteBatch.Begin();
                spriteBatch.DrawString(ScreenManager.Font, "Loading...", (new Vector2(viewport.Width, viewport.Height) - textSize) / 2, Color.White * (TransitionAlpha / 255f));
                spriteBatch.End();
            }
        }
    }
}
