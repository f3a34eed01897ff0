using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace BulletEngine
{
    public abstract class GameBase : Game
    {
        /// <summary>
        /// Defines the maximum number of players allowed by xbox
        /// </summary>
        public const int MAX_XBOX_PLAYERS = (int)PlayerIndex.Four + 1;
        public static readonly bool EnableDiagnostics = 
#if DEBUG
            true;
#else
            false;
#endif

        #region Common Game Variables
        public readonly string TitleName = "BulletEngine_Game";
        public static bool IsTrialMode { get { return Guide.IsTrialMode; } }
        #endregion Common Game Variables

        #region Player Data
        protected readonly GamePlayerData[] PlayerData = new GamePlayerData[MAX_XBOX_PLAYERS];
        #endregion Player Data

        #region Graphics/Sound Member Variables
        // Graphics Manager
        protected GraphicsDeviceManager m_GraphicsManager;
        #endregion Graphics Member Variables


        #region Constructor
        /// <summary>
        /// Creates a new game and initializes everything to proper state
        /// </summary>
        /// <param name="titleName">The title of the game</param>
        public GameBase(string titleName)
        {
            // setup member variables
            this.TitleName = titleName;




            // Common Graphics Creation
            m_GraphicsManager = new GraphicsDeviceManager(this);
            m_GraphicsManager.PreferMultiSampling = true;
            // MonoGame's OpenGL port asks for 32 samples, which drivers refuse; 4 is widely supported.
            m_GraphicsManager.PreparingDeviceSettings += (sender, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;
            m_GraphicsManager.PreferredBackBufferWidth = 1280;
            m_GraphicsManager.PreferredBackBufferHeight = 720;
            m_GraphicsManager.PreferredBackBufferFormat = SurfaceFormat.Color;
            m_GraphicsManager.PreferredDepthStencilFormat = DepthFormat.Depth24;
            m_GraphicsManager.SynchronizeWithVerticalRetrace = true;


            this.IsFixedTimeStep = false;
            
        }
        #endregion Constructor

        protected override void Initialize()
        {
            // Reset the vibration motors, 
            GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
            GamePad.SetVibration(PlayerIndex.Two, 0.0f, 0.0f);
            GamePad.SetVibration(PlayerIndex.Three, 0.0f, 0.0f);
            GamePad.SetVibration(PlayerIndex.Four, 0.0f, 0.0f);




            // enable queries of gamer profiles
            Components.Add(new GamerServicesComponent(this));


            for (int i = 0; i < PlayerData.Length; i++)
                PlayerData[i] = new GamePlayerData(this, (PlayerIndex)i);

            // Hook into gamer services events, and get any signed in players we need to update our profile
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                SignedInEventArgs gamerArgs = new SignedInEventArgs(gamer);
                SignedInGamer_SignedIn(this, gamerArgs);

            }

            // Done
            base.Initialize();
        }

        #region Collaborative Gamer Services
        private void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            int indexOfPlayer = (int)e.Gamer.PlayerIndex;
            PlayerData[indexOfPlayer] = new GamePlayerData(this, e.Gamer.PlayerIndex);
        }

        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            int indexOfPlayer = (int)e.Gamer.PlayerIndex;
            PlayerData[indexOfPlayer] = new GamePlayerData(this, e.Gamer.PlayerIndex);
        }

        #endregion Collaborative Gamer Services

        public GamePlayerData GetPlayerData(PlayerIndex playerIndex)
        {
            return PlayerData[(int)playerIndex];
        }


    }
}
