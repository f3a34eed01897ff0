/*
 * Lets a player toggle handedness, Y-axis inversion and vibration, next to a controller diagram
 * whose labels follow the chosen hand. The current values live in static fields: they are loaded
 * from the player's saved settings when a known player opens the screen, and otherwise carry over
 * from the last opening. Each toggle flips one value and calls SetMenuEntryText to refresh the
 * entry text and diagram labels. Nothing is written out until the screen is removed, when
 * SavePlayerSettings copies the values into the controlling player's data and saves it to file.
 */
using System;
using ShootingRange;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO.IsolatedStorage;
using BulletEngine;

namespace GameStateManagement
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    class OptionsMenuScreen : MenuScreen
    {
        MenuEntry handednessMenuEntry;
        MenuEntry invertYAxisMenuEntry;
		MenuEntry vibrationMenuEntry;

		/// <summary>
		/// Static, so all instances share these values and they persist between openings; the
		/// defaults apply when no player data is loaded.
		/// </summary>
		private static RifleInput.EHandedness currentHandedness = RifleInput.EHandedness.RightHanded;
		private static bool currentInvertYAxis = false;
		private static bool currentVibration = true;

		/// <summary>
		/// Created in the constructor and loaded in OnAddScreen; it must be loaded before Draw uses
		/// it.
		/// </summary>
		private ControlMapDisplay controlMap;

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsMenuScreen(bool asPopup, PlayerIndex? playerIndex)
            : base("Options / Controls")
        {
			// A popup darkens the screens behind it in Draw.
			IsPopup = asPopup;

			controlMap = new ControlMapDisplay();

			if (playerIndex != null)
			{
				// If no data is found for the player, the static values stay as they were.
				GamePlayerData playerData = GameShell.GetTheGame().GetPlayerData((PlayerIndex)playerIndex);
			
				if (playerData != null)
				{
					currentHandedness = (playerData.GlobalSettings.LeftHanded ? RifleInput.EHandedness.LeftHanded : RifleInput.EHandedness.RightHanded);
					currentInvertYAxis = playerData.GlobalSettings.InvertYAxis;
					currentVibration = playerData.GlobalSettings.EnableVibration;
				}
			}

            // Create our menu entries.
            handednessMenuEntry = new MenuEntry(string.Empty);
            invertYAxisMenuEntry = new MenuEntry(string.Empty);
			vibrationMenuEntry = new MenuEntry(string.Empty);
            SetMenuEntryText();

            MenuEntry back = new MenuEntry("Back");

            // Hook up menu event handlers.
            handednessMenuEntry.Selected += HandednessMenuEntrySelected;
            invertYAxisMenuEntry.Selected += InvertYAxisMenuEntrySelected;
			vibrationMenuEntry.Selected += VibrationMenuEntrySelected;
            // Back uses the MenuScreen overload that takes event arguments, so it behaves like
            // cancelling the menu.
            back.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(handednessMenuEntry);
            MenuEntries.Add(invertYAxisMenuEntry);
			MenuEntries.Add(vibrationMenuEntry);
            MenuEntries.Add(back);
        }

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        private void SetMenuEntryText()
        {
			// The enum name is shown as it is, e.g. "Controls: RightHanded".
			handednessMenuEntry.Text = "Controls: " + currentHandedness;
            invertYAxisMenuEntry.Text = "Invert Y Axis: " + (currentInvertYAxis ? "yes" : "no");
			vibrationMenuEntry.Text = "Vibration: " + (currentVibration ? "on" : "off");

			// Update the bitmap for controls since players may be playing with right or left-handed
			bool bRightHanded = (currentHandedness == RifleInput.EHandedness.RightHanded);
			// Handedness swaps each label between the left and right controls; the shoulder button
			// with no action gets null.
			controlMap.LeftTrigger = bRightHanded ? "Zoom" : "Fire / Trigger";
			controlMap.LeftShoulder = bRightHanded ? "Toggle Scope" : null;
			controlMap.RightTrigger = bRightHanded ? "Fire / Trigger" : "Zoom";
			controlMap.RightShoulder = bRightHanded ? null : "Toggle Scope";
			controlMap.LeftStick = bRightHanded ? "Aim" : "Stabilize\nGrip";
			controlMap.RightStick = bRightHanded ? "Stabilize\nGrip" : "Aim";
			controlMap.DPad = "Adjust Scope";
			controlMap.Back = null;
			controlMap.Start = "Pause";
			controlMap.A = "Reload";
			controlMap.B = "Range\nEstimator";
			controlMap.X = "Skip BulletCam";
			controlMap.Y = "Bullet-Drop\nTable";
		}

		/// <summary>
		/// Perform any expensive content loads here
		/// </summary>
		public override void OnAddScreen()
		{
			if (controlMap != null)
			{
				controlMap.LoadContent(this.ScreenManager.Game.GraphicsDevice, this.ScreenManager.Game.Content);
			}

			base.OnAddScreen();
		}

		/// <summary>
		/// Save the player's settings when the screen is removed
		/// </summary>
		public override void OnRemoveScreen()
		{
			SavePlayerSettings();

			base.OnRemoveScreen();
		}

        /// <summary>
        /// Event handler for when the Handedness menu entry is selected.
        /// </summary>
        void HandednessMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
			// Any value other than the two known ones is left unchanged.
			switch (currentHandedness)
			{
				case RifleInput.EHandedness.LeftHanded:
					currentHandedness = RifleInput.EHandedness.RightHanded;
					break;
				case RifleInput.EHandedness.RightHanded:
					currentHandedness = RifleInput.EHandedness.LeftHanded;
					break;
				default:
					break;
			}

            SetMenuEntryText();
        }

        /// <summary>
        /// Event handler for when the InvertYAxis menu entry is selected.
        /// </summary>
        void InvertYAxisMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
			currentInvertYAxis = !currentInvertYAxis;
            SetMenuEntryText();
        }

        /// <summary>
        /// Event handler for when the Vibration menu entry is selected.
        /// </summary>
        void VibrationMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
			currentVibration =  !currentVibration;
            SetMenuEntryText();
        }

		public override void Draw(DualGameTime gameTime)
		{
			if (IsPopup)
			{
				// Integer arithmetic: a TransitionAlpha of 255 fades to 170.
				this.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
			}

			if (controlMap != null)
			{
				controlMap.Alpha = TransitionAlpha;
				// Drawn before base.Draw, so the menu text is drawn on top of the diagram.
				controlMap.Draw(new Vector2(600,100), this.ScreenManager.Game.GraphicsDevice, this.ScreenManager.SpriteBatch);
			}

			base.Draw(gameTime);
		}

		private void SavePlayerSettings()
		{
			// Settings are saved only for the controlling player, and nothing is saved when there
			// is none.
			PlayerIndex? playerIndex = this.ControllingPlayer;
			if (playerIndex != null)
			{
				GamePlayerData playerData = GameShell.GetTheGame().GetPlayerData((PlayerIndex)ControllingPlayer);
				if (playerData != null)
				{
					// The settings are read, changed and assigned back as a whole, so the change
					// reaches playerData even if GlobalSettings returns a copy.
					GamePlayerData.SGlobalSettings globalSettings = playerData.GlobalSettings;
					globalSettings.InvertYAxis = currentInvertYAxis;
					globalSettings.EnableVibration = currentVibration;
					globalSettings.LeftHanded = (currentHandedness == RifleInput.EHandedness.LeftHanded);

					playerData.GlobalSettings = globalSettings;

					// This is the only point where the options are saved to disk.
					playerData.SaveSettingsToFile();
				}
			}
		}
	}
}
