/*
 * Turns one gamepad into rifle controls. Handedness decides which trigger and thumbstick act as
 * the rifle's trigger and grip, and the other thumbstick aims. Each Update shifts 50-frame
 * histories of trigger and grip positions, derives trigger velocity and acceleration and grip
 * velocity over roughly the last 0.1 s, then computes reticle deflection, sets the rumble motors
 * and builds this frame's newly pressed buttons. Initialize must run before Update because it
 * allocates the history arrays. m_PreviousState links consecutive frames for button edge
 * detection, and OnRifleFired stores the time that starts the rumble pulse.
 */
#region

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BulletEngine;

#endregion

namespace ShootingRange
{
    /// <summary>
    /// Per-controller input component. Callers read ReticleDeflection, TriggerPosition and
    /// ButtonPresses after Update has run for the frame.
    /// </summary>
    public class RifleInput : GameObjectBase
    {
        public enum EHandedness
        {
            RightHanded,
            LeftHanded
        }

        #region Member Variables

        /// <summary>
        /// Once a D-pad direction has been held longer than 0.5 s of real time since its fresh
        /// press, it is reported as pressed on every frame until released, not at fixed intervals.
        /// </summary>
        private const float keyRepeatTimeThreshold = 0.5f;

        //Grip Stick Sweet Spot
        public const float GripStickSweetSpotMin = 0.15f;
        /// <summary>
        /// Outside the non-beginner range 0.15 to 0.8 of grip stick length, wobble is multiplied.
        /// Grip lengths above 0.85 are normalized to 1, so any grip past that point is outside the
        /// sweet spot.
        /// </summary>
        public const float GripStickSweetSpotMax = 0.8f;

        /// <summary>
        /// Real time of the latest released-to-pressed transition for each D-pad direction, used
        /// for the hold-to-repeat check.
        /// </summary>
        struct DPadPressedTimes
        {
            public TimeSpan Up;
            public TimeSpan Down;
            public TimeSpan Left;
            public TimeSpan Right;
        }

        /// <summary>
        /// History depth. The velocity window usually covers far fewer frames, about 6 at 60 fps,
        /// and reaches all 50 only when recorded frame times are tiny or still zero.
        /// </summary>
        private const int numHistoryFrames = 50;

        // the player index corresponding to this controller
        private PlayerIndex m_ControllerIndex;

        // the previous frame's controller state
        private GamePadState m_PreviousState;

        //the buttons for this frame
        private Buttons m_ButtonPresses;

        /// <summary>
        /// Only written on a fresh press, so a held direction keeps its original timestamp.
        /// </summary>
        private DPadPressedTimes m_DPadPressTimes;

        // recent values for the trigger, grip stick.    The index 0 is the latest frame.
        private float[] m_TriggerPosition;
        /// <summary>
        /// Only index 0 of m_GripStickVelocity is written and read; the shift loop in Update does
        /// not move it.
        /// </summary>
        private float[] m_TriggerVelocity;
        private float[] m_TriggerAcceleration;
        private float[] m_FrameTimes;
        private Vector2[] m_GripStickPosition;
        private Vector2[] m_GripStickVelocity;

        // - scope breathing
        private float m_BreathingTime;

        // parameters to be tweaked per individual
        private float m_BreathingRate;

        // amplitude of sin function
        private float m_BreathingAmplitude;

        /// <summary>
        /// Heartbeat rate and amplitude are randomized per instance in the constructor.
        /// m_AimStickAmplitude is the base aim-stick scale exposed as AimStickSensitivity.
        /// </summary>
        private float m_HeartBeatRate;
        private float m_HeartBeatAmplitude;
        private float m_AimStickAmplitude;
        private System.Random randGen;

        /// <summary>
        /// Result of CalculateReticleDeflection, recomputed from zero on every qualifying Update.
        /// </summary>
        private Vector2 m_ReticleDeflection;

        /// <summary>
        /// Stays null until OnRifleFired is first called; while null there is no firing rumble.
        /// </summary>
        private DualGameTime m_RifleFiredTime;

        private EHandedness m_Handedness;
        /// <summary>
        /// When true, the aim stick's Y is negated before it is cubed.
        /// </summary>
        public Boolean InvertY;
        #endregion

        #region Properties

        public Vector2 ReticleDeflection { get { return m_ReticleDeflection; } }
        public float TriggerPosition { get { return m_TriggerPosition[0]; } }
        public Buttons ButtonPresses { get { return m_ButtonPresses; } }

        public float AimStickSensitivity
        {
            get { return m_AimStickAmplitude; }
            set { m_AimStickAmplitude = value; }
        }

        public EHandedness Handedness { get { return m_Handedness; } set { m_Handedness = value; } }

        /// <summary>
        /// When false, Update still calls SetVibration but sends zero to both motors.
        /// </summary>
        public Boolean EnableVibration = true;
        #endregion

        #region Constructor

        public RifleInput(GameBase game, PlayerIndex controllerIndex)
            : base(game)
        {
            m_ControllerIndex = controllerIndex;

            randGen = new System.Random();
            // Next() % 256 gives 0 to 255, so the breathing rate falls between 1.5 and about 1.749
            // radians per second of game time, and the amplitude between 0.3 and about 0.3996.
            m_BreathingRate = 1.5f + (randGen.Next() % 256) / 1024f;
            m_BreathingAmplitude = 0.3f + (randGen.Next() % 256) / 2560f;

            // Heartbeat rate ranges from 5 to 6 radians per second, and its amplitude from 0.025
            // to about 0.0873, far smaller than breathing.
            m_HeartBeatRate = 5f + (randGen.Next() % 256) / 255f;
            m_HeartBeatAmplitude = 0.025f + (randGen.Next() % 256) / 4096f;

            // Default aim scale. CalculateReticleDeflection multiplies it by 5 whenever the stick
            // button is not pressed, so it becomes 0.5.
            m_AimStickAmplitude = 0.1f;
        }

        #endregion

        #region Parameters to tune

        // trigger velocity below which it is ignored
        public readonly float TriggerVelocityThreshold = 0.15f;
        /// <summary>
        /// Acceleration and velocity must exceed these thresholds before they add wobble, and
        /// velocity above its threshold also drives the right motor.
        /// </summary>
        public readonly float TriggerAccelThreshold = 1f;
        /// <summary>
        /// Seconds of real time after a shot during which the left motor runs at full strength.
        /// </summary>
        public readonly float RifleFiredVibrationFalloff = 0.5f;
        #endregion

        #region Methods

        /// <summary>
        /// Allocates every history array at full length, zero-filled. Update and GetLatestData
        /// index these arrays unconditionally.
        /// </summary>
        public override void Initialize()
        {
            m_TriggerPosition = new float[numHistoryFrames];
            m_TriggerVelocity = new float[numHistoryFrames];
            m_TriggerAcceleration = new float[numHistoryFrames];
            m_FrameTimes = new float[numHistoryFrames];
            m_GripStickPosition = new Vector2[numHistoryFrames];
            m_GripStickVelocity = new Vector2[numHistoryFrames];
            base.Initialize();
        }

        /// <summary>
        /// Real elapsed time drives the input histories and the rumble timing. Game elapsed time
        /// drives breathing and heartbeat and scales the random deflection.
        /// </summary>
        public override void Update(DualGameTime gameTime)
        {
            var elapsedSeconds = (float)gameTime.ElapsedRealTime.TotalSeconds;
            var elapsedGameSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Breathing phase advances even on frames skipped by the guard below.
            m_BreathingTime += elapsedGameSeconds;

            // Frames shorter than 1 ms of real time change nothing else, and ButtonPresses and
            // m_PreviousState keep their last values.
            if (elapsedSeconds > 0.001f)
            {
                GamePadState currentGamePad = GamePad.GetState(m_ControllerIndex, GamePadDeadZone.Circular);

                // Both states must be connected, so on the first connected frame the histories do
                // not advance because m_PreviousState is still disconnected. Deflection is still
                // computed from the old history.
                if (currentGamePad.IsConnected && m_PreviousState.IsConnected)
                {
                    // Shifts every history back one slot from the newest end, discarding the entry
                    // at index 49, so that index 0 is free for this frame.
                    for (int i = m_TriggerPosition.Length - 1; i >= 1; i--)
                    {
                        m_FrameTimes[i] = m_FrameTimes[i - 1];
                        m_TriggerPosition[i] = m_TriggerPosition[i - 1];
                        m_TriggerVelocity[i] = m_TriggerVelocity[i - 1];
                        m_TriggerAcceleration[i] = m_TriggerAcceleration[i - 1];
                        m_GripStickPosition[i] = m_GripStickPosition[i - 1];
                    }
                    m_FrameTimes[0] = elapsedSeconds;
                    m_TriggerPosition[0] = m_Handedness == EHandedness.RightHanded ? currentGamePad.Triggers.Right : currentGamePad.Triggers.Left;
                    m_GripStickPosition[0] = m_Handedness == EHandedness.RightHanded ? currentGamePad.ThumbSticks.Right : currentGamePad.ThumbSticks.Left;

                    //Clamp the Grip to the outside edge of the circle.
                    float maxgrip = 0.85f;
                    // For example, (0.9, 0) has length 0.9, which exceeds 0.85, so it becomes (1,
                    // 0). Lengths at or below 0.85 pass through unchanged.
                    if (m_GripStickPosition[0].LengthSquared() > maxgrip * maxgrip)
                    {
                        m_GripStickPosition[0].Normalize();
                    }


                    // average over approx. 0.1 sec stick movement to get a good sense of velocity
                    int numFrames = 0;
                    // Adjacent differences telescope, so the sum equals position[0] minus
                    // position[n]. At 1/60 s per frame, about 6 frames are summed, and a trigger
                    // rising 0.6 over them yields a velocity of 6 per second.
                    float time = 0.1f;
                    float elapsedTime = 0;
                    m_TriggerVelocity[0] = 0f;
                    m_TriggerAcceleration[0] = 0f;
                    m_GripStickVelocity[0] = new Vector2(0, 0);
                    // The loop stops once the accumulated time reaches 0.1 s or after 49 frames,
                    // so at least one frame is always summed and numFrames is at least 1.
                    for (int i = 0; elapsedTime < time && i < m_FrameTimes.Length - 1; i++)
                    {
                        elapsedTime += m_FrameTimes[i];
                        m_TriggerVelocity[0] += m_TriggerPosition[i] - m_TriggerPosition[i + 1];
                        m_GripStickVelocity[0] += m_GripStickPosition[i] - m_GripStickPosition[i + 1];
                        numFrames = i + 1;
                    }
                    m_TriggerVelocity[0] /= elapsedTime;
                    m_GripStickVelocity[0] /= elapsedTime;

                    // This is the change from last frame's velocity divided by the mean frame time
                    // in the window. For example, 6 now, 5.4 before and 6 frames over 0.1 s give
                    // 0.6 / 0.0167, about 36.
                    m_TriggerAcceleration[0] = (m_TriggerVelocity[0] - m_TriggerVelocity[1]) / (elapsedTime / numFrames);

                }

                // update deflection
                CalculateReticleDeflection(currentGamePad, elapsedGameSeconds);

                // update vibration
                if (!GameBase.EnableDiagnostics)
                {
                    float rifleFiredVibration = 0f;
                    if (m_RifleFiredTime != null)
                    {
                        // Uses the stored time object's TotalRealTime, so this measures real
                        // seconds since OnRifleFired was called.
                        float secondsSinceFired = (float)(gameTime.TotalRealTime - m_RifleFiredTime.TotalRealTime).TotalSeconds;
                        rifleFiredVibration = (RifleFiredVibrationFalloff - secondsSinceFired) / RifleFiredVibrationFalloff;
                        // Makes the pulse all-or-nothing rather than a fade. For example, 0.2 s
                        // after a shot gives (0.5 - 0.2) / 0.5 = 0.6, which snaps to 1; at 0.5 s
                        // or later it is 0.
                        rifleFiredVibration = rifleFiredVibration > 0f ? 1f : 0f;
                    }
                    float leftMotor = rifleFiredVibration;
                    // Trigger velocity below the threshold makes its term negative and lowers the
                    // motor. Grip speed always adds to it, and the result is clamped to the range
                    // 0 to 1.
                    float rightMotor = rifleFiredVibration + (m_TriggerVelocity[0] - TriggerVelocityThreshold) + m_GripStickVelocity[0].Length();
                    rightMotor = MathHelper.Max(0f, MathHelper.Min(1f, rightMotor));
                    if (!EnableVibration)
                    {
                        leftMotor = 0f;
                        rightMotor = 0f;
                    }
                    GamePad.SetVibration(m_ControllerIndex, leftMotor, rightMotor);
                }

                // update buttons pressed
                Buttons currentButtons = (Buttons)0;

                //Training Buttons
                if (currentGamePad.Buttons.A == ButtonState.Pressed)
                {
                    if (m_PreviousState.Buttons.A == ButtonState.Released)
                    {
                        currentButtons |= Buttons.A;
                    }
                }

                if (currentGamePad.Buttons.B == ButtonState.Pressed)
                {
                    if (m_PreviousState.Buttons.B == ButtonState.Released)
                    {
                        currentButtons |= Buttons.B;
                    }
                }

                if (currentGamePad.Buttons.X == ButtonState.Pressed)
                {
                    if (m_PreviousState.Buttons.X == ButtonState.Released)
                    {
                        currentButtons |= Buttons.X;
                    }
                }

                if (currentGamePad.Buttons.Y == ButtonState.Pressed)
                {
                    if (m_PreviousState.Buttons.Y == ButtonState.Released)
                    {
                        currentButtons |= Buttons.Y;
                    }
                }

                if (currentGamePad.Buttons.Start == ButtonState.Pressed)
                {
                    if (m_PreviousState.Buttons.Start == ButtonState.Released)
                    {
                        currentButtons |= Buttons.Start;
                    }
                }
                if (currentGamePad.Buttons.Back == ButtonState.Pressed)
                {
                    if (m_PreviousState.Buttons.Back == ButtonState.Released)
                    {
                        currentButtons |= Buttons.Back;
                    }
                }

                if (currentGamePad.Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    if (m_PreviousState.Buttons.LeftShoulder == ButtonState.Released)
                    {
                        currentButtons |= Buttons.LeftShoulder;
                    }
                }

                if (currentGamePad.Buttons.RightShoulder == ButtonState.Pressed)
                {
                    if (m_PreviousState.Buttons.RightShoulder == ButtonState.Released)
                    {
                        currentButtons |= Buttons.RightShoulder;
                    }
                }

                //NOTE: Calculating time as total time, not elapsed time
                if (currentGamePad.DPad.Up == ButtonState.Pressed)
                {
                    // A fresh press records its time. A continued hold is reported only after
                    // keyRepeatTimeThreshold has passed; the same pattern repeats for the other
                    // three directions.
                    if (m_PreviousState.DPad.Up == ButtonState.Released)
                    {
                        currentButtons |= Buttons.DPadUp;
                        m_DPadPressTimes.Up = gameTime.TotalRealTime;
                    }
                    else if (keyRepeatTimeThreshold < gameTime.TotalRealTime.TotalSeconds - m_DPadPressTimes.Up.TotalSeconds)
                    {
                        currentButtons |= Buttons.DPadUp;
                    }
                }

                if (currentGamePad.DPad.Down == ButtonState.Pressed)
                {
                    if (m_PreviousState.DPad.Down == ButtonState.Released)
                    {
                        currentButtons |= Buttons.DPadDown;
                        m_DPadPressTimes.Down = gameTime.TotalRealTime;
                    }
                    else if (keyRepeatTimeThreshold < gameTime.TotalRealTime.TotalSeconds - m_DPadPressTimes.Down.TotalSeconds)
                    {
                        currentButtons |= Buttons.DPadDown;
                    }
                }

                if (currentGamePad.DPad.Left == ButtonState.Pressed)
                {
                    if (m_PreviousState.DPad.Left == ButtonState.Released)
                    {
                        currentButtons |= Buttons.DPadLeft;
                        m_DPadPressTimes.Left = gameTime.TotalRealTime;
                    }
                    else if (keyRepeatTimeThreshold < gameTime.TotalRealTime.TotalSeconds - m_DPadPressTimes.Left.TotalSeconds)
                    {
                        currentButtons |= Buttons.DPadLeft;
                    }
                }

                if (currentGamePad.DPad.Right == ButtonState.Pressed)
                {
                    if (m_PreviousState.DPad.Right == ButtonState.Released)
                    {
                        currentButtons |= Buttons.DPadRight;
                        m_DPadPressTimes.Right = gameTime.TotalRealTime;
                    }
                    else if (keyRepeatTimeThreshold < gameTime.TotalRealTime.TotalSeconds - m_DPadPressTimes.Right.TotalSeconds)
                    {
                        currentButtons |= Buttons.DPadRight;
                    }
                }
                // Replaces the whole set each qualifying frame, so a press is visible to callers
                // for just one Update.
                m_ButtonPresses = currentButtons;

                // Stored even when disconnected, which is why the connection check above can
                // compare against it.
                m_PreviousState = currentGamePad;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Keeps the time object itself; Update later reads its TotalRealTime to time the rumble
        /// pulse.
        /// </summary>
        public void OnRifleFired(DualGameTime gameTime)
        {
            m_RifleFiredTime = gameTime;
        }
        #endregion
        /// <summary>
        /// XNA's Vector2 multiply works component by component, so (0.5, -0.5) becomes (0.125,
        /// -0.125). Signs are kept, and small stick movements are damped much more than large ones.
        /// </summary>
        protected Vector2 Cube(Vector2 input)
        {
            return input * input * input;
        }
        /// <summary>
        /// Reads the index-0 history values, so Update calls it after the histories have been
        /// refreshed. It also queries the active game's difficulty on every call.
        /// </summary>
        protected void CalculateReticleDeflection(GamePadState currentGamePad, float gameTimeStep)
        {
            bool beginner = GameShell.GetTheGame().ActiveGame.GameDifficulty == ShootingRangeGame.EGameDifficulty.Beginner;

            float maximumSensitivity = 10;

            var stickPressed = ((m_Handedness == EHandedness.RightHanded) ? currentGamePad.Buttons.RightStick : currentGamePad.Buttons.LeftStick);

            float cMicroJitterAmp = 10;
            float cMicroJitterFreq = 0.1f;
            float coWobbleFreq = 0.35f;
            float cgWobbleFreq = 0.25f;
            float aimStickSensitivity = m_AimStickAmplitude;

            //Normalized direction generator
            var mjitterDirection = new Vector2(((randGen.Next() % 256) - 128) / 255.0f, ((randGen.Next() % 256) - 128) / 255.0f);
            float mjitterMag = mjitterDirection.Length();
            if (mjitterMag != 0)
            {
                mjitterDirection.Normalize();
            }
            else
            {
                mjitterDirection = Vector2.Zero;
            }
            var randomDirection = new Vector2(((randGen.Next() % 256) - 128) / 255.0f, ((randGen.Next() % 256) - 128) / 255.0f);
            float randomMag = randomDirection.Length();
            if (randomMag != 0)
            {
                randomDirection.Normalize();
            }
            else
            {
                randomDirection = Vector2.Zero;
            }

            // In beginner mode both wobble factors are doubled, and the grip sweet-spot check is
            // skipped.
            if (beginner)
            {
                coWobbleFreq *= 2;
                cgWobbleFreq *= 2;
            }
            else
            {
                // shake more for hand position outside of sweet spot
                var gripStickMag = m_GripStickPosition[0].Length();
                if (gripStickMag < GripStickSweetSpotMin || gripStickMag > GripStickSweetSpotMax)
                {
                    // For example, a grip length of 0.1 raises coWobbleFreq from 0.35 to 3.5 and
                    // cgWobbleFreq from 0.25 to 1.25.
                    coWobbleFreq *= 10;
                    cgWobbleFreq *= 5;
                }
            }

            // no wobble while the trigger is released
            if (m_TriggerPosition[0] == 0)
            {
                cgWobbleFreq = 0;
            }

            var composeBreathe = new Vector2(0, m_BreathingAmplitude);
            var heartBeat = new Vector2(0, m_HeartBeatAmplitude);
            // Pressing the stick removes breathing but keeps the base aim scale. Releasing it
            // keeps breathing and raises the aim scale fivefold.
            if (stickPressed == ButtonState.Pressed)
            {
                // Stick Breathing
                composeBreathe *= 0;
            }
            else
            {
                aimStickSensitivity *= 5;
            }

            // combine above calculated data and compute deflection
            m_ReticleDeflection = Vector2.Zero;
            m_ReticleDeflection += composeBreathe * (float)Math.Sin(m_BreathingTime * m_BreathingRate);
            m_ReticleDeflection += heartBeat * (float)Math.Sin(m_BreathingTime * m_HeartBeatRate);
            // Grip velocity scales each axis separately, and trigger position scales the whole
            // term, so this jitter is zero while the grip is still or the trigger is untouched.
            m_ReticleDeflection += randomDirection * (cMicroJitterAmp * m_GripStickVelocity[0]) * (cMicroJitterFreq * m_TriggerPosition[0]);
            // Velocity and acceleration only add wobble by how far they exceed their thresholds,
            // and both wobble terms share the mjitterDirection direction.
            m_ReticleDeflection += mjitterDirection * (coWobbleFreq * MathHelper.Max(0, m_TriggerVelocity[0] - TriggerVelocityThreshold));
            m_ReticleDeflection += mjitterDirection * (cgWobbleFreq * MathHelper.Max(0, m_TriggerAcceleration[0] - TriggerAccelThreshold));

            // apply time correction
            m_ReticleDeflection *= gameTimeStep;

            // Aiming uses the thumbstick opposite the grip stick.
            var aimStick = ((m_Handedness == EHandedness.RightHanded) ? currentGamePad.ThumbSticks.Left : currentGamePad.ThumbSticks.Right);

            if (InvertY)
                aimStick.Y *= -1;

            // Added after the time scaling, so aim-stick movement per frame does not depend on
            // frame length.
            m_ReticleDeflection += Cube(aimStick) * aimStickSensitivity;

            float reticleDeflectionMag = m_ReticleDeflection.Length();
            // Caps the length at 10 while keeping direction. For example, (12, 16) has length 20
            // and is scaled by 0.5 to (6, 8).
            if (reticleDeflectionMag > maximumSensitivity)
            {
                m_ReticleDeflection *= maximumSensitivity / reticleDeflectionMag;
            }
        }

        /// <summary>
        /// After an Update, m_PreviousState already holds this frame's pad state, so the stick
        /// button reading matches the returned histories.
        /// </summary>
        public void GetLatestData(out float triggerPos, out float triggerVel, out float triggerAcc, out bool stickPressed, out Vector2 stickPos, out Vector2 stickVel)
        {
            ButtonState stickButton = (m_Handedness == EHandedness.RightHanded) ? m_PreviousState.Buttons.RightStick : m_PreviousState.Buttons.LeftStick;
            triggerPos = m_TriggerPosition[0];
            triggerVel = m_TriggerVelocity[0];
            triggerAcc = m_TriggerAcceleration[0];
            stickPressed = stickButton == ButtonState.Pressed;
            stickPos = m_GripStickPosition[0];
            stickVel = m_GripStickVelocity[0];
        }

        /// <summary>
        /// Overwrites the previous state with the pad's current state, so buttons already held are
        /// not reported as fresh presses on the next Update.
        /// </summary>
        public void ForceSaveCurrentState()
        {
            GamePadState currentGamePad = GamePad.GetState(m_ControllerIndex, GamePadDeadZone.Circular);
            m_PreviousState = currentGamePad;
        }
    }
}
