/*
 * Reads the keyboard and the four gamepads once a frame and answers the menu questions: a key
 * or button counts when it is down now and was up last frame. Keyboard presses belong to the
 * controlling player, or to player one when there is none.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    public class InputState
    {
        public const int MaxInputs = 4;

        /// <summary>
        /// Current and previous states; a press is new when the control is down in the current
        /// state and up in the previous one.
        /// </summary>
        KeyboardState currentKeyboardState;
        KeyboardState lastKeyboardState;
        /// <summary>
        /// One entry per PlayerIndex, with One to Four stored at 0 to 3.
        /// </summary>
        readonly GamePadState[] currentGamePadStates = new GamePadState[MaxInputs];
        readonly GamePadState[] lastGamePadStates = new GamePadState[MaxInputs];

        public void Update()
        {
            // The old current state becomes the previous one before reading, so Update must run
            // exactly once per frame for each press to be seen once.
            lastKeyboardState = currentKeyboardState;
            currentKeyboardState = Keyboard.GetState();
            for (int i = 0; i < MaxInputs; i++)
            {
                lastGamePadStates[i] = currentGamePadStates[i];
                currentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // The keyboard belongs to no player, so the index reports the controlling player, or
            // One.
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return currentKeyboardState.IsKeyDown(key) && lastKeyboardState.IsKeyUp(key);
        }

        /// <summary>
        /// A new press on the controlling player's gamepad, or on any gamepad when there is none.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                playerIndex = (PlayerIndex)i;
                // A null controlling player lets any gamepad count; the first gamepad with a new
                // press wins.
                if ((controllingPlayer == null || controllingPlayer == playerIndex)
                    && currentGamePadStates[i].IsButtonDown(button) && lastGamePadStates[i].IsButtonUp(button))
                    return true;
            }
            // With no press the index is still set, as the out parameter requires.
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return false;
        }

        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // The checks short-circuit, so playerIndex comes from the check that succeeded or,
            // when none did, from the last one. Example: with no controlling player and A newly
            // pressed on gamepad three, both key checks fail and IsNewButtonPress returns true
            // with playerIndex Three.
            return IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            // The pressing player is not needed here, so the index is discarded.
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }
    }
}
