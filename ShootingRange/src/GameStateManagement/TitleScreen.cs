/*
 * Shows the game title over a one-entry menu. Choosing "Press Start" adds the main menu for the
 * player who pressed it. Cancel is ignored, so the title screen never exits by itself.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// The title screen waits for the player to press Start and then
    /// opens the main menu.
    /// </summary>
    class TitleScreen : MenuScreen
    {
		/// <summary>
		/// Create new Title screen instance
		/// </summary>
        public TitleScreen(): base("Marksman: Long Range")
        {
            // Create our menu entries.
            MenuEntry pressStartMenuEntry = new MenuEntry("Press Start");

            // The press is handled through the entry's Selected event, not by overriding
            // OnSelectEntry.
            pressStartMenuEntry.Selected += PressStartMenuEntrySelected;

            MenuEntries.Add(pressStartMenuEntry);


        }

		/// <summary>
		/// Event handler for when the Press Start menu entry is selected.
		/// </summary>
        void PressStartMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Trigger Start
            ScreenManager.AddScreen(new MainMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// The empty override stops the base ExitScreen from running.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Do not cancel the title screen
        }
    }
}
