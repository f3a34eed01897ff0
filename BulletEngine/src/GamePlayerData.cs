/*
 * Keeps one player's settings: it starts them from the signed-in gamer profile or from fixed
 * defaults, and it loads and saves them through the GameSaveData base. Drawing code calls
 * WaitForSelectStorageDevice repeatedly. It either asks the player to sign in or opens storage
 * device selection, and returns the current guide state. When OnStorageDeviceSelected later runs
 * with a Succeeded state, the stored settings file replaces the in-memory settings.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace BulletEngine
{
    public class GamePlayerData : GameSaveData
    {
        /// <summary>
        /// This is a value type, so GlobalSettings returns a copy. Changing a field on that copy
        /// has no effect until the whole struct is assigned back.
        /// </summary>
        public struct SGlobalSettings
        {
            // Yes, global.
            public bool EnableVibration;
            public bool InvertYAxis;
            public bool LeftHanded;

            public int AudioMasterVolume;
            public int AudioSoundEffectVolume;
            public int AudioMusicVolume;
        }

        public GamePlayerData(GameBase game, PlayerIndex playerIndex)
            : base(game)
        {

            // Grab all global setting from the player profile, if we can
            m_PlayerIndex = playerIndex;


            // Grab the players gamer tag
            GamerTag = "Player";

            // Read the settings from the gamer profile, if we are signed in
            SignedInGamer gamer = Gamer.SignedInGamers[m_PlayerIndex];

            // If no gamer is signed in at this index, the tag stays "Player" and the control
            // defaults are used. The audio volumes are not set in either branch, so they stay at
            // zero.
            if (gamer != null)
            {
                GamerTag = gamer.Gamertag;
                GrabOptionsFromGamerProfile(gamer);
            }
            else
            {
                m_Settings.InvertYAxis = false;
                m_Settings.LeftHanded = false;
                m_Settings.EnableVibration = true;
            }
        }

        #region Gamer Profile Callbacks 
        private void GrabOptionsFromGamerProfile(SignedInGamer gamer)
        {
            m_Settings.InvertYAxis = gamer.GameDefaults.InvertYAxis;
            // LeftHanded comes from the profile's MoveWithRightThumbStick preference.
            m_Settings.LeftHanded = gamer.GameDefaults.MoveWithRightThumbStick;
            m_Settings.EnableVibration = true;
        }
        #endregion Gamer Profile Callbacks


        #region Player Data Members
        private PlayerIndex m_PlayerIndex;
        public readonly string GamerTag;
        private SGlobalSettings m_Settings;
        public SGlobalSettings GlobalSettings { get { return m_Settings; } set { m_Settings = value; } }
        #endregion Player Data Members





        #region GameSaveData Event Delegates
        /// <summary>
        /// Meant to be called repeatedly. The sign-in guide opens only while no guide is visible,
        /// and device selection opens only from the NotOpened state, so repeated calls do not
        /// reopen either one.
        /// </summary>
        public DeviceSelectGuideState WaitForSelectStorageDevice()
        {
            // Take all steps up to where we store our player data.
            UpdateValidityOfPlayerDevice();
            SignedInGamer gamer = Gamer.SignedInGamers[m_PlayerIndex];
            if (gamer == null)
            {
                // Try to sign in, and get back here.
                if (!Guide.IsVisible)
                    Guide.ShowSignIn(1, false);
                
            }
            else
            {
                // Select player storage
                if (ShowingDeviceSelectGuide == DeviceSelectGuideState.NotOpened)
                    OpenPlayerStorageDevice(gamer);
            }

            return ShowingDeviceSelectGuide;
        }


        protected override void OnStorageDeviceSelected()
        {
            base.OnStorageDeviceSelected();

            // Settings load only after a successful selection; in any other state the current
            // settings are kept.
            if (ShowingDeviceSelectGuide == DeviceSelectGuideState.Succeeded)
            {
                // Retrieve the game settings
                LoadSettingsFromFile();
            }
        }

        private const string SettingsFilename = "BulletEngineSettings.xml";
        private bool LoadSettingsFromFile()
        {
            // The file's contents are read straight into m_Settings through ref, and the bool from
            // the base call is passed back.
            return LoadPlayerData<SGlobalSettings>(SettingsFilename, ref m_Settings);

        }
        public bool SaveSettingsToFile()
        {
            return SavePlayerData<SGlobalSettings>(SettingsFilename, m_Settings);
        }

        #endregion GameSaveData Event Delegates

        /// <summary>
        /// Hide the fact we need a parameter
        /// </summary>
        public new bool LoadPlayerData<T>(string filename, ref T outVal)
        {
            // Public pass-through to the base method; HighScoreManager uses it to load its score
            // list for a player.
            return base.LoadPlayerData<T>(filename, ref outVal);
        }
        public new bool SavePlayerData<T>(string filename, T inVal)
        {
            return base.SavePlayerData<T>(filename, inVal);
        }
        
    }
}
