/*
 * A layer of the screen system: a menu, a popup or the gameplay itself. A screen transitions on
 * when it is added, transitions off when it is covered by another screen (unless it is a popup
 * over it), and ExitScreen transitions it off and then removes it from its ScreenManager.
 */
using System;
using Microsoft.Xna.Framework;
using BulletEngine;

namespace GameStateManagement
{
    public abstract class GameScreen
    {
        /// <summary>
        /// A popup leaves the screens under it drawn and active.
        /// </summary>
        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>
        /// 0 when the screen is fully on, 1 when it is fully off.
        /// </summary>
        public float TransitionPosition { get; protected set; }

        public byte TransitionAlpha { get { return (byte)(255 - TransitionPosition * 255); } }

        public ScreenState ScreenState { get; protected set; }

        public bool IsExiting { get; protected internal set; }

        public bool IsActive
        {
            get { return !otherScreenHasFocus && (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active); }
        }

        bool otherScreenHasFocus;

        /// <summary>
        /// The player whose input this screen takes, or null for any player.
        /// </summary>
        public PlayerIndex? ControllingPlayer { get; internal set; }

        public ScreenManager ScreenManager { get; internal set; }

        protected GameScreen()
        {
            TransitionPosition = 1;
            ScreenState = ScreenState.TransitionOn;
        }

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        public virtual void OnAddScreen() { }

        public virtual void OnRemoveScreen() { }

        public virtual void Update(DualGameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Moves the transition position; returns false once it has reached its end.
        /// </summary>
        bool UpdateTransition(DualGameTime gameTime, TimeSpan time, int direction)
        {
            float delta = (time == TimeSpan.Zero) ? 1 : (float)(gameTime.ElapsedRealTime.TotalMilliseconds / time.TotalMilliseconds);
            TransitionPosition = MathHelper.Clamp(TransitionPosition + delta * direction, 0, 1);
            return TransitionPosition > 0 && TransitionPosition < 1;
        }

        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(DualGameTime gameTime) { }

        /// <summary>
        /// Transitions the screen off, then removes it.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }
}
