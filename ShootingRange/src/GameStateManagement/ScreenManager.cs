/*
 * Holds the stack of screens: updates them top down, gives input to the topmost active screen
 * only, and draws them bottom up, skipping hidden ones.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BulletEngine;

namespace GameStateManagement
{
    public class ScreenManager
    {
        /// <summary>
        /// Bottom to top: the last screen in the list is the topmost one.
        /// </summary>
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Refilled each Update, so screens can be added or removed while others update.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();
        InputState input = new InputState();
        Texture2D blankTexture;
        /// <summary>
        /// Before Initialize, screens are added without loading content; Initialize then loads them
        /// all.
        /// </summary>
        bool isInitialized;

        public Game Game { get; private set; }
        public SpriteBatch SpriteBatch { get; private set; }
        public SpriteFont Font { get; private set; }

        public ScreenManager(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// Loads the shared content and the content of the screens added so far.
        /// </summary>
        public void Initialize()
        {
            SpriteBatch = new SpriteBatch(Game.GraphicsDevice);
            Font = Game.Content.Load<SpriteFont>("SpriteFont1");
            blankTexture = new Texture2D(Game.GraphicsDevice, 1, 1);
            // A 1 by 1 white pixel that FadeBackBufferToBlack stretches and tints.
            blankTexture.SetData(new Color[] { Color.White });

            isInitialized = true;
            foreach (GameScreen screen in screens)
                screen.LoadContent();
        }

        public void Update(DualGameTime gameTime)
        {
            input.Update();

            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                // Screens are taken from the top down.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    // Only the topmost screen that is transitioning on or active gets input, and
                    // every screen below is told another has focus. Example: with a popup over the
                    // gameplay, the popup handles input, and the gameplay is updated with focus
                    // taken but not covered, so it stays drawn.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }
                    // A non-popup marks every lower screen as covered, which makes them transition
                    // off.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public void Draw(DualGameTime gameTime, GraphicsDevice device)
        {
            // Drawn over a copy, so a screen's Draw may add or remove screens.
            foreach (GameScreen screen in screens.ToArray())
            {
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
            }
        }

        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // Content is loaded before the screen joins the list and before OnAddScreen runs.
            if (isInitialized)
                screen.LoadContent();
            screens.Add(screen);
            screen.OnAddScreen();
        }

        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
                screen.UnloadContent();
            screens.Remove(screen);
            // Also dropped from the pending list, so a screen removed mid-Update is not updated
            // later in that frame.
            screensToUpdate.Remove(screen);
            screen.OnRemoveScreen();
        }

        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Darkens what is drawn so far by a black layer of the given alpha (0 to 255).
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = Game.GraphicsDevice.Viewport;
            SpriteBatch.Begin();
            // With SpriteBatch's default alpha blending, alpha 128 leaves roughly half the
            // brightness.
            SpriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(0, 0, 0, alpha));
            SpriteBatch.End();
        }
    }
}
