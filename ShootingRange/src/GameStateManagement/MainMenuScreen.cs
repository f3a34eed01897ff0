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

namespace GameStateManagement {
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : MenuScreen {

        bool m_bCreatedInTrialMode;

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen() : base("Marksman: Long Range") {

            m_bCreatedInTrialMode = BulletEngine.GameBase.IsTrialMode;

            // Create our menu entries.
            MenuEntry playGameMenuEntry = new MenuEntry("Play");
            MenuEntry optionsMenuEntry = new MenuEntry("Options / Controls");
            MenuEntry howToPlayMenuEntry = new MenuEntry("How to Play");
            MenuEntry creditsMenuEntry = new MenuEntry("Credits");
            MenuEntry buyGameMenuEntry = new MenuEntry("Buy Game");
            MenuEntry exitMenuEntry = new MenuEntry("Exit");

            // Hook up menu event handlers.
            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            howToPlayMenuEntry.Selected += HowToPlayMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            buyGameMenuEntry.Selected += BuyGameMenuEntrySelected;
            exitMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(howToPlayMenuEntry);
            MenuEntries.Add(creditsMenuEntry);

            if (m_bCreatedInTrialMode) {
                MenuEntries.Add(buyGameMenuEntry);
            }

            MenuEntries.Add(exitMenuEntry);
        }

        // Suspend / resume the menu sounds, based on the focus..

        public override void Update(BulletEngine.DualGameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {

            // Notice if trial-mode has switched and if so, restart this menu.

            bool bDoUpdate = false;

            if (IsExiting) {
                // exiting, keep updating so the transition finishes
                bDoUpdate = true;

            } else if (m_bCreatedInTrialMode != BulletEngine.GameBase.IsTrialMode) {
                // trial mode switch, immediate restart
                ExitScreen();
                ScreenManager.AddScreen(new MainMenuScreen(), this.ControllingPlayer);

            } else {
                // If we have a controlling player (Xbox version) then
                // wait for the storage device select screen to close..
                if (this.ControllingPlayer != null) {
                    BulletEngine.GamePlayerData playerData = ShootingRange.GameShell.GetTheGame().GetPlayerData((PlayerIndex)ControllingPlayer);
                    BulletEngine.GameSaveData.DeviceSelectGuideState state = (playerData == null)? BulletEngine.GameSaveData.DeviceSelectGuideState.Cancelled: playerData.WaitForSelectStorageDevice();

                    switch (state) {
                        // if storage is unavailable still wait for it to be resolved.
                        case BulletEngine.GameSaveData.DeviceSelectGuideState.Open:
                            break;
                        // okay to draw main menu.
                        case BulletEngine.GameSaveData.DeviceSelectGuideState.Succeeded:
                        case BulletEngine.GameSaveData.DeviceSelectGuideState.Cancelled:
                            bDoUpdate = true;
                            break;
                    }
                } else {
                    // pc version
                    ExitScreen();
                }
            }


            // do update per above decision
            if (bDoUpdate) {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }
        }


        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            ScreenManager.AddScreen(new ShootingRange.GameplaySetupScreen(), e.PlayerIndex);
        }

        void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            ScreenManager.AddScreen(new HowToPlayScreen(false), e.PlayerIndex);
        }

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            ScreenManager.AddScreen(new OptionsMenuScreen(false, e.PlayerIndex), e.PlayerIndex);
        }

        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            ScreenManager.AddScreen(new CreditsMenuScreen(false), e.PlayerIndex);
        }

        void BuyGameMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            if (ControllingPlayer != null) {

                SignedInGamer gamer = SignedInGamer.SignedInGamers[(PlayerIndex)ControllingPlayer];

                if (gamer != null && gamer.Privileges.AllowPurchaseContent) {
                    Guide.ShowMarketplace((PlayerIndex)ControllingPlayer);
                } else {
                    MessageBoxScreen screen = new MessageBoxScreen("Only LIVE profiles can purchase content", true);
                    ScreenManager.AddScreen(screen, this.ControllingPlayer);
                }
            }
        }


        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the game.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex) {
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(
                                                           "Exit?");

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e) {
            ScreenManager.Game.Exit();
        }
    }
}
