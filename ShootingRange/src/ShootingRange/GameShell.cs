#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using GameStateManagement;
using BulletEngine;
#endregion

namespace ShootingRange {

    // Our main game class is derived from BulletEngine.GameBase, which handles a number of
    // game tasks for us. In addition, this class handles the game "state" - if it's running
    // the menus or which level of the game is active and which part of that game we are in.

    public class GameShell : GameBase {

        static GameShell s_TheGame;

        // The shell holds the "screens" (title, menu, etc) and the active game.
        private ScreenManager m_ScreenManager;
        private ShootingRangeGame m_ActiveGame;

        private SoundManager m_SoundManager;

        private SpriteBatch m_spriteBatch;
        private static SpriteFont s_Font;
        private static ButtonText s_ButtonFont;

        // We are keeping track of two game times - actual and pausing times.

        private DateTime m_GameStartTime;
        private DateTime m_LastFrameTime;

        private DualGameTime m_RunningGameTime;

        private FramerateGraph framerateGraph;

        public Texture2D whiteTex;
        public Texture2D checkerTex;
        public TextureCube whiteCubeTex;

        // The "singleton" idea of only having one instance of a class. It's just way easier
        // access everything from everywhere.
        public static GameShell GetTheGame() { return s_TheGame; }

        // Read-only public access to a few game components.
        public readonly HighScores HighScores;
        public ShootingRangeGame ActiveGame { get { return m_ActiveGame; } }
        public SoundManager SoundManager { get { return m_SoundManager; } }
        public bool IsPaused { get { return (m_ActiveGame != null && m_ActiveGame.IsPaused); } }

        // Initial setup of the GameShell class - contructor calls the base class constructor
        // with an appropriate game name.

        public GameShell() : base("MarksmanLongRange_by_LanleRa") {

            // This is a bit of a default, can be overridden with settings.

            Content.RootDirectory = "Content";

            // Target sizings, can be overridden with XML game settings.

            m_GraphicsManager.PreferredBackBufferWidth = 1280;
            m_GraphicsManager.PreferredBackBufferHeight = 720;

            // Saving our self for later access.

            s_TheGame = this;

            // Create new game timers.

            m_RunningGameTime = new DualGameTime(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0));

            // Create our screen (menu etc) manager and sound manager.

            m_ScreenManager = new ScreenManager(this);
            m_SoundManager = new SoundManager(this);

            // Add the background and title screens to that menu/screen queue.

            m_ScreenManager.AddScreen(new BackgroundScreen(), null);
            m_ScreenManager.AddScreen(new TitleScreen(), null);

            // Setup the multiplayer high-scores for the game.

            HighScores = new HighScores(this);
        }

        // Set the active game - active meaning the player is playing the game
        // right now.

        public void SetActiveGame(ShootingRangeGame theGame) { m_ActiveGame = theGame; }

        // Initialize handles all the "setup" operations we need that don't have
        // to do with drawing.

        protected override void Initialize() {

            // Keep track of the starting game time.

            m_GameStartTime = DateTime.Now;
            m_LastFrameTime = m_GameStartTime;

            // Create a memory/update/draw graph if the diagnostic mode
            // is enabled.

            if (EnableDiagnostics) framerateGraph = new FramerateGraph();

            base.Initialize();
        }

        // Load all the content we need for the shell game, like the title
        // screens and maybe some other items.

        protected override void LoadContent() {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            s_Font = Content.Load<SpriteFont>("SpriteFont1");
            s_ButtonFont = new ButtonText(Content, ButtonText.ButtonFontAssetName);

            // Setup some "non-texture" textures we are going to use
            // for drawing various fading stuff.

            whiteTex = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            whiteTex.SetData(new Color[] { Color.White });

            whiteCubeTex = new TextureCube(GraphicsDevice, 1, false, SurfaceFormat.Color);
            whiteCubeTex.SetData(CubeMapFace.PositiveX, new Color[] { Color.White });
            whiteCubeTex.SetData(CubeMapFace.NegativeX, new Color[] { Color.White });
            whiteCubeTex.SetData(CubeMapFace.PositiveY, new Color[] { Color.White });
            whiteCubeTex.SetData(CubeMapFace.NegativeY, new Color[] { Color.White });
            whiteCubeTex.SetData(CubeMapFace.PositiveZ, new Color[] { Color.White });
            whiteCubeTex.SetData(CubeMapFace.NegativeZ, new Color[] { Color.White });

            checkerTex = Content.Load<Texture2D>("Texture/Checker");

            // Have to initialize the screen manager in LoadContent.

            if (m_ScreenManager != null) m_ScreenManager.Initialize();

            // Also initialize the graph.

            if (framerateGraph != null) framerateGraph.Initialize();
        }

        protected override void UnloadContent() {
            Content.Unload();
        }

        // Update all the logic for the shell game (like the high scores or
        // maybe the title display) view.

        protected override void Update(GameTime gameTime) {
            double gameSpeed = (ActiveGame == null) ? 1 : ActiveGame.GameSpeed;

            m_SoundManager.SetGameSpeed(gameSpeed);

            // Scale the elapsed game time by the game speed and keep it in a sane
            // range; while paused the game time stands still.

            long elapsedTicks = (long)(gameTime.ElapsedGameTime.Ticks * gameSpeed);

            if (IsPaused) elapsedTicks = 0;
            else elapsedTicks = Math.Max(1L, Math.Min(3300000L, elapsedTicks));

            DateTime now = DateTime.Now;
            TimeSpan totalGameTime = now - m_GameStartTime;
            TimeSpan actualElapsed = now - m_LastFrameTime;

            m_LastFrameTime = now;

            // Create an updated game time struct.

            m_RunningGameTime = new DualGameTime(totalGameTime, actualElapsed, TimeSpan.FromTicks(m_RunningGameTime.TotalGameTime.Ticks + elapsedTicks), TimeSpan.FromTicks(elapsedTicks), gameTime.IsRunningSlowly);

            // Update our main game object.

            if (m_ActiveGame != null) m_ActiveGame.Update(m_RunningGameTime);

            // Update our shell screens.

            if(m_ScreenManager != null) m_ScreenManager.Update(m_RunningGameTime);

            // Update the timing graph.

            if (framerateGraph != null) framerateGraph.Update(m_RunningGameTime);

            base.Update(gameTime);
        }

        // Draw all of our screens for the shell game - the title screen
        // or the high-score list screens.

        protected override void Draw(GameTime gameTime) {

            // Have to reset the depth stencil state because SpriteBatch
            // screws it up by default.

            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);

            if (m_ActiveGame != null) m_ActiveGame.Draw(m_RunningGameTime, GraphicsDevice);
            if (m_ScreenManager != null) m_ScreenManager.Draw(m_RunningGameTime, GraphicsDevice);
            if (framerateGraph != null) framerateGraph.Draw(m_RunningGameTime, GraphicsDevice);

            base.Draw(gameTime);
        }

        // Go back to the main menu, in its own context.

        public void ReturnToMenu(PlayerIndex ControllingPlayer) {
            LoadingScreen.Load(m_ScreenManager, false, ControllingPlayer,
                new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
        }

        //------------------------------------------------------------------------------------------------------------
        //

        private static Vector2 MeasureText(string str, SpriteFont font) {
            return font.MeasureString(str);
        }

        public static Vector2 MeasureText(string str) { return MeasureText(str, s_Font); }

        //------------------------------------------------------------------------------------------------------------
        //

        private static void DrawText(string str, Vector2 pos, Color color, SpriteBatch batch, SpriteFont font) {
            if (color.A >= 255 && color != Color.Black) {
                batch.DrawString(font, str, new Vector2(pos.X - 1, pos.Y), Color.Black);
                batch.DrawString(font, str, new Vector2(pos.X + 1, pos.Y), Color.Black);
                batch.DrawString(font, str, new Vector2(pos.X - 1, pos.Y - 1), Color.Black);
                batch.DrawString(font, str, new Vector2(pos.X + 1, pos.Y + 1), Color.Black);
                batch.DrawString(font, str, new Vector2(pos.X + 1, pos.Y - 1), Color.Black);
                batch.DrawString(font, str, new Vector2(pos.X - 1, pos.Y + 1), Color.Black);
            }

            batch.DrawString(font, str, new Vector2(pos.X, pos.Y), color);
        }

        public static void DrawText(string str, Vector2 pos, Color color, SpriteBatch batch) { DrawText(str, pos, color, batch, s_Font); }

        public static void DrawText(string str, Point pos, Color color, SpriteBatch batch) {
            Vector2 fPos = new Vector2(pos.X, pos.Y);
            DrawText(str, fPos, color, batch, s_Font);
        }

        public static void DrawText(string str, Vector2 pos, SpriteBatch batch) { DrawText(str, pos, Color.White, batch); }
        public static void DrawText(string str, Point pos, SpriteBatch batch) {
            Vector2 fPos = new Vector2(pos.X, pos.Y);
            DrawText(str, fPos, Color.White, batch);
        }

        //------------------------------------------------------------------------------------------------------------
        //

        public enum ETextJustify { LeftTop, LeftMid, LeftBottom, CenterTop, CenterMid, CenterBottom, RightTop, RightMid, RightBottom }

        private static Vector2 DrawJustifiedText(string str, Vector2 anchorPos, ETextJustify justify, Color color, SpriteBatch batch, SpriteFont font) {

            Vector2 dim = font.MeasureString(str);

            float X = anchorPos.X;
            float Y = anchorPos.Y;

            switch (justify) {

                // Set X to aligment

                case ETextJustify.LeftTop:
                case ETextJustify.LeftMid:
                case ETextJustify.LeftBottom:
                    X = anchorPos.X;
                    break;
                case ETextJustify.CenterTop:
                case ETextJustify.CenterMid:
                case ETextJustify.CenterBottom:
                    X = anchorPos.X - (int)(dim.X / 2f + 0.5f);
                    break;
                case ETextJustify.RightTop:
                case ETextJustify.RightMid:
                case ETextJustify.RightBottom:
                    X = anchorPos.X - (int)(dim.X + 0.5f);
                    break;
            }

            switch (justify) {

                // Set Y to aligment

                case ETextJustify.LeftTop:
                case ETextJustify.CenterTop:
                case ETextJustify.RightTop:
                    Y = anchorPos.Y;
                    break;
                case ETextJustify.LeftMid:
                case ETextJustify.CenterMid:
                case ETextJustify.RightMid:
                    Y = anchorPos.Y - (int)(dim.Y / 2f + 0.5f);
                    break;
                case ETextJustify.LeftBottom:
                case ETextJustify.CenterBottom:
                case ETextJustify.RightBottom:
                    Y = anchorPos.Y - (int)(dim.Y + 0.5f);
                    break;
            }

            Vector2 RealPos = new Vector2(X, Y);
            DrawText(str, RealPos, color, batch, font);

            return dim;
        }

        public static Vector2 DrawJustifiedText(string str, Vector2 anchorPos, ETextJustify justify, Color color, SpriteBatch batch) { return DrawJustifiedText(str, anchorPos, justify, color, batch, s_Font); }
        public static Vector2 DrawJustifiedText(string str, Point anchorPos, ETextJustify justify, Color color, SpriteBatch batch) {
            Vector2 fAnchorPos = new Vector2(anchorPos.X, anchorPos.Y);
            return DrawJustifiedText(str, fAnchorPos, justify, color, batch, s_Font);
        }

        public static Vector2 DrawCenteredText(string str, Vector2 centerPos, Color color, SpriteBatch batch) { return DrawJustifiedText(str, centerPos, ETextJustify.CenterMid, color, batch); }

        //------------------------------------------------------------------------------------------------------------
        //

        public static Vector2 DrawButtonText(ButtonText.Buttons button, Vector2 anchorPos, ETextJustify justify, Color color, SpriteBatch batch) {

            SpriteFont font = s_ButtonFont.Font;
            string fontText = s_ButtonFont.GetFontText(button);

            switch (justify) {
                case ETextJustify.LeftBottom:
                case ETextJustify.CenterBottom:
                case ETextJustify.RightBottom:
                    anchorPos.Y += s_ButtonFont.FontHeight / 3f;
                    break;
                case ETextJustify.LeftTop:
                case ETextJustify.CenterTop:
                case ETextJustify.RightTop:
                    anchorPos.Y -= s_ButtonFont.FontHeight / 3f;
                    break;
            }

            Vector2 dim = DrawJustifiedText(fontText, anchorPos, justify, color, batch, font);
            dim.Y /= 2;

            return dim;
        }

        //------------------------------------------------------------------------------------------------------------
        //

        public static void DrawLine(Vector2 start, Vector2 end, int thickness, Color lineColor, GraphicsDevice device, SpriteBatch spriteBatch) {
            Vector2 edge = end - start;
            float mag = Vector2.Distance(start, end);
            float angle = (float)Math.Atan2(edge.Y, edge.X);

            spriteBatch.Draw(GetTheGame().whiteTex, start, new Rectangle(0, 0, 1, 1), lineColor, angle, Vector2.Zero, new Vector2(mag, thickness), SpriteEffects.None, 0);
        }

        public static void DrawRect(Rectangle outsideRect, int thickness, Color edgeColor, Color fillColor, SpriteBatch batch) {

            Texture2D whiteTex = GetTheGame().whiteTex;

            if (fillColor.A > 0) {
                batch.Draw(whiteTex, outsideRect, fillColor);
            }

            batch.Draw(whiteTex, new Rectangle(outsideRect.Left, outsideRect.Top, outsideRect.Width, thickness), edgeColor);
            batch.Draw(whiteTex, new Rectangle(outsideRect.Left, outsideRect.Bottom - thickness, outsideRect.Width, thickness), edgeColor);
            batch.Draw(whiteTex, new Rectangle(outsideRect.Left, outsideRect.Top, thickness, outsideRect.Height), edgeColor);
            batch.Draw(whiteTex, new Rectangle(outsideRect.Right - thickness, outsideRect.Top, thickness, outsideRect.Height), edgeColor);
        }
    }
}
