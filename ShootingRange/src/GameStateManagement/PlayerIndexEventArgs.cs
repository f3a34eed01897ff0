/*
 * Carries the PlayerIndex of whoever triggered an event, fixed at construction;
 * MenuEntry.OnSelectEntry creates one for each selection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    /// <summary>
    /// Custom EventArgs type, which includes the Xbox 360 controller index
    /// of the player that triggered the event.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        /// <summary>
        /// This is assigned only in the constructor, so the value cannot change after the event is
        /// raised.
        /// </summary>
        PlayerIndex playerIndex;


        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }


        /// <summary>
        /// Gets the index of the player who triggered this event.
        /// </summary>
        public PlayerIndex PlayerIndex { get { return playerIndex; } }
    }
}
