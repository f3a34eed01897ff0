using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    public class SoundManager : GameObjectBase
    {
        // We use dB pressure to calculate sound levels. The human ear cannot amplify sound past one level, and we should
        // lower sound if it is too loud. We also should stop rendering sounds if they are all very quite or too far away
        #region Nested Types

        public class SoundEffectPlayState
        {
            //-------------------------------------------------------------------
            public SoundState State;
            public float dBPressureLevel;
            public Vector3 Position;
            public SoundState? DesiredState;
            //-------------------------------------------------------------------
        }

        #endregion Nested Types


        #region Protected Member Variables
        protected class SoundPositionInstance
        {
            //---------------------------------------------------
            public SoundEffectInstance Effect;
            public bool IsAmbient; // treat all sound comming from the ambient as if it were within 1 meter of the listener.
            public SoundEffectPlayState PublicState;
            //---------------------------------------------------
            public void UpdateState()
            {
                // purge effect if we dont track it anymore, because we hit our sound instance limit
                if (Effect == null)
                {
                    PublicState.State = SoundState.Stopped;
                    return;
                }


                // Enforce the desried state
                if (PublicState.DesiredState.HasValue)
                {
                    switch (PublicState.DesiredState.Value)
                    {
                        case SoundState.Stopped:
                            if (Effect.State != SoundState.Stopped)
                                Effect.Stop();
                            break;

                        case SoundState.Paused:
                            if (Effect.State == SoundState.Playing)
                                Effect.Pause();
                            break;

                        case SoundState.Playing:
                            if (Effect.State == SoundState.Paused)
                                Effect.Resume();
                            break;
                    }
                    PublicState.DesiredState = null;
                }

                // Bring up to date with the state
                PublicState.State = Effect.State;

            }
            //---------------------------------------------------
        }


        #endregion Protected Member Variables

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">The parent game reference</param>
        public SoundManager(GameBase game)
            : base(game)
        {
        }

        #endregion Constructor



        #region Private Member Variables
        // Dynamic effect management
        private const float c_SoundLevelFalloffRate = 0.25f;  // Per second, how much slower the sound level can get
        private const float c_BaseSoundLevel = 120;     // 120db pressure is full volume ([0-120] dB SPL maps to [0-1] range) 



        // Following a sphere fall off rule, so everything less than 1 meter is equivalent to 1 meter
        private const float MinSoundDistance = 1f;

        private List<SoundPositionInstance> m_PlayingEffects = new List<SoundPositionInstance>();
        private Vector3 m_ListenerPosition = Vector3.Zero;
        public Vector3 ListenerPosition { get { return m_ListenerPosition; } set { m_ListenerPosition = value; } }



        private double m_GameSpeed = 1.0;

        private float m_PrevMaxSoundLevel = c_BaseSoundLevel;

        #endregion Private Member Variables

        #region Public Methods


        public override void Initialize()
        {


            base.Initialize();
        }

        public override void Update(DualGameTime gameTime)
        {
            UpdateAllEffects(gameTime);

            base.Update(gameTime);
        }

        protected void UpdateAllEffects(DualGameTime gameTime)
        {
            // maps [0.1, 10] -> [-1, 1]
            // maps [0.316..., 3.162...] -> [-0.5, 0.5]
            float pitchAdjustment = (float)Math.Log10(m_GameSpeed);
            pitchAdjustment = MathHelper.Clamp(pitchAdjustment, -1f, 1f); // [0.1, 10] maps to pitch -1.0 to 1.0


            // Just adjust the sound effect for distance and direction
            List<SoundPositionInstance> ended = new List<SoundPositionInstance>();
            float maxDBPressure = 0;
            foreach (SoundPositionInstance effect in m_PlayingEffects)
            {
                effect.UpdateState();

                if (effect.PublicState.State == SoundState.Stopped)
                {
                    ended.Add(effect);
                    continue;
                }

                // Track the loudest sound
                if (effect.PublicState.dBPressureLevel > maxDBPressure)
                    maxDBPressure = effect.PublicState.dBPressureLevel;
            }

            // Update the global sound level to the highest of sounds, and fall off at a a constant rate
            if (maxDBPressure > m_PrevMaxSoundLevel)
            {
                m_PrevMaxSoundLevel = maxDBPressure;
            }
            else
            {
                float falloff = (float)(c_SoundLevelFalloffRate * gameTime.ElapsedGameTime.TotalSeconds);
                m_PrevMaxSoundLevel = m_PrevMaxSoundLevel * (1.0f - falloff) + maxDBPressure * falloff;

                // Always clamp to [c_BaseSoundLevel, ...]
                if (m_PrevMaxSoundLevel < c_BaseSoundLevel)
                    m_PrevMaxSoundLevel = c_BaseSoundLevel;
            }


            maxDBPressure = m_PrevMaxSoundLevel;
            foreach (SoundPositionInstance effect in m_PlayingEffects)
            {
                if (effect.PublicState.State != SoundState.Stopped)
                {
                    AdjustSoundEffect(maxDBPressure, pitchAdjustment, effect);
                }
            }

            // Get rid of our unnessecary pointers
            foreach (SoundPositionInstance endedEffect in ended)
            {
                m_PlayingEffects.Remove(endedEffect);
                endedEffect.Effect.Dispose();
                endedEffect.Effect = null;
            }

        }

        private void AdjustSoundEffect(float maxSoundLevel, float pitchAdjustment, SoundPositionInstance instance)
        {
            float baseLevel = maxSoundLevel;    // start based off the maximum sound level of all sounds. Lower our sounds to match this maximum



            // Pitch adjustment of 1.0 maps to 2x increases of pitch speed (therefore speed)
            instance.Effect.Pitch = pitchAdjustment;


            // Distance reduces the sound level, everything closer than 1 meter counts as 1 meter
            float distance = instance.IsAmbient ? MinSoundDistance : (m_ListenerPosition - instance.PublicState.Position).Length();
            distance = Math.Max(MinSoundDistance, distance);
            double dBDifference = Math.Max(0f, baseLevel - (instance.PublicState.dBPressureLevel - 20.0 * Math.Log10(distance)));




            // Convert movin from dB pressure difference to volume
            //      objectiveSoundLevel_db = originalObjectiveSoundLevel_db + 20*Math.log10(distance)
            // therfore distance = 10^((originalObjectiveSoundLevel_db - objectiveSoundLevel_db) / 20) = 10^(dbDifference / 20.0)
            // and intensity = volume ^ power = power ^ (x/10) therefore
            // volume = intensity ^ (1/power) = power ^ (dbDifference / 20.0 / 10.0)
            float volume = (float)Math.Pow(10.0, (-dBDifference + 20.0) / 20.0) / 10f;
            volume = (float)Math.Sqrt(volume);    // Convert from intensity to amplitude

            instance.Effect.Volume = MathHelper.Clamp(volume, 0, 1);


            // Pause/resume all sound effects in accordance with the pause state
            if (m_IsPaused)
            {
                if (instance.Effect.State == SoundState.Playing)
                    instance.Effect.Pause();
            }
            else
            {
                if (instance.Effect.State == SoundState.Paused)
                    instance.Effect.Resume();
            }

            instance.UpdateState();
        }

        public SoundEffectPlayState PlayEffect(SoundEffect effect, Vector3 position, int dBLoudness, bool loop)
        {
            SoundPositionInstance instance = new SoundPositionInstance();
            instance.PublicState = new SoundEffectPlayState();
            instance.PublicState.Position = position;
            instance.PublicState.dBPressureLevel = dBLoudness;

            try
            {
                instance.IsAmbient = false;
                instance.Effect = effect.CreateInstance();
                AdjustSoundEffect(m_PrevMaxSoundLevel, 0, instance);   // Adjust the sound effect now, without delay
                instance.Effect.IsLooped = loop;
                instance.Effect.Play();

                instance.UpdateState();
                m_PlayingEffects.Add(instance);
            }
            // We've most likely hit the hardware instance limit, discard this playing instance.
            catch (InstancePlayLimitException)
            {
                if (instance.Effect != null)
                    instance.Effect.Dispose();
                instance.PublicState.State = SoundState.Stopped;
            }


            // Done
            return instance.PublicState;
        }

        public SoundEffectPlayState PlayEffectAmbient(SoundEffect effect, int dBLoudness, bool loop)
        {
            SoundPositionInstance instance = new SoundPositionInstance();
            instance.PublicState = new SoundEffectPlayState();
            instance.PublicState.Position = Vector3.Zero;
            instance.PublicState.dBPressureLevel = dBLoudness;

            try
            {
                // Always is ambient - Ignore all "distance/position" effects on this guy
                instance.IsAmbient = true;
                instance.Effect = effect.CreateInstance();
                AdjustSoundEffect(m_PrevMaxSoundLevel, 0, instance);   // Adjust the sound effect now, without delay
                instance.Effect.IsLooped = loop;
                instance.Effect.Play();

                instance.UpdateState();
                m_PlayingEffects.Add(instance);
            }
            // We've most likely hit the hardware instance limit, discard this playing instance.
            catch (InstancePlayLimitException)
            {
                if (instance.Effect != null)
                    instance.Effect.Dispose();
                instance.PublicState.State = SoundState.Stopped;
            }


            // Done
            return instance.PublicState;
        }

        public void ClearAllEffects()
        {
            foreach (SoundPositionInstance anEffect in m_PlayingEffects)
            {
                anEffect.Effect.Stop();
                anEffect.UpdateState();
                anEffect.Effect.Dispose();
            }
            m_PlayingEffects.Clear();
        }

        public void SetGameSpeed(double gameSpeed)
        {
            m_GameSpeed = gameSpeed;
        }


        private bool m_IsPaused = false;
        public void SetPauseState(bool isPaused)
        {
            m_IsPaused = isPaused;
            if (m_IsPaused)
            {
                // Immediately pause all paused sounds
                UpdateAllEffects(new DualGameTime());
            }

        }

        #endregion Public Methods
    }
}
