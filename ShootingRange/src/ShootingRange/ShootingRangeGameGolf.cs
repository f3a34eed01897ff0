/*
 * Runs a course of five targets at hidden distances, where the score is the total ammunition used.
 * Initialize spreads the distances across a band scaled by difficulty, shuffles their order and
 * makes the first target active. Each Update checks the active target's latest impact. A bullseye
 * score of 10 or more advances the course, or ends it and saves the total shots after the last
 * target. OnFire charges each shot to the active target, and AllowFire stops fire once the course
 * is finished.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BulletEngine;
using GameStateManagement;

namespace ShootingRange
{
    /// <summary>
    /// 'Golf' game mode, where the player has to shoot targets at various ranges.
    /// </summary>
    class ShootingRangeGameGolf : ShootingRangeGame
    {
        // ---------- Construction / init ----------


        public ShootingRangeGameGolf
        (
            PlayerIndex launchPlayer,
            EGameDifficulty gameDifficulty,
            Rifle.RifleProperties chosenRifle
        )
            : base
            (
                launchPlayer,
                EGameType.RifleGolf,
                gameDifficulty,
                chosenRifle,
                targetDist: 0,                          // don't care
                targetStyle: (chosenRifle.ReticleStyle == Reticle.EStyle.ACOG_M193) ? Target.EStyle.Wear40cm : Target.EStyle.Bullseye,
                altitudeMeters: 0
            )
        {
            // The course always begins at target 1; Update advances this index and AllowFire reads
            // it.
            m_ActiveTargetIndex = 0;

            // {0} is NumTargetsNeeded, 5; unlike the timed mode there is no distance to state.
            m_BriefingText = String.Format
            (
                "Use as little ammunition as possible. There is no time limit.\n"
                +"Hit the 10-point bullseye on each of {0} targets to proceed.\n"
                +"\n"
                +"You must estimate the range to each target and aim accordingly.\n"
                +"Hold B to use Range Estimator. Adjust with DPad up/down\n"
                +"The rifle is currently zeroed for {1} meters, hold Y for drop table.\n",
                NumTargetsNeeded, chosenRifle.ZeroDistance
            );
        }







        private static void Swap<T>(ref T lhs, ref T rhs) { T temp = lhs; lhs = rhs; rhs = temp; }
        /// <summary>
        /// Every position is swapped with an index chosen from the whole array, itself included,
        /// which reorders the array in place.
        /// </summary>
        private static void Shuffle<T>(ref T[] arr)
        {
            Random rand = new Random();
            for (int i = 0; i < arr.Length; i++)
            {
                // Pick random element to swap.
                int j = rand.Next(arr.Length); // 0 through arr.Length - 1
                Swap<T>(ref arr[i], ref arr[j]);
            }
        }

        public override void Initialize()
        {
            // Generate random intervals
            float[] intervals = new float[NumTargetsNeeded];
            {
                // monotonically increasing to bring about as even distribution as possible
                for (int i = 0; i < intervals.Length; i++)
                {
                    // Interval i falls in [i/5, (i+1)/5), e.g. i = 2 with NextDouble 0.5 gives
                    // 0.5, so each fifth of the band gets exactly one target before the shuffle.
                    intervals[i] = (float)(i + m_RandGen.NextDouble()) / intervals.Length;
                }
                Shuffle(ref intervals);
            }

            // Calculate target distances based on intervals.
            float scale = 400;
            // Medium and Hard share 900; any other difficulty keeps 400.
            switch (GameDifficulty)
            {
                case EGameDifficulty.Beginner:
                    scale = 200;
                    break;
                case EGameDifficulty.Easy:
                    scale = 400;
                    break;
                case EGameDifficulty.Medium:
                    scale = 900;
                    break;
                case EGameDifficulty.Hard:
                    scale = 900;
                    break;
            }

            m_TargetCourse = new TargetScore[NumTargetsNeeded];

            for (int i = 0; i < m_TargetCourse.Length; i++)
            {
                // Distances lie in [100, 100 + scale); e.g. Easy with interval 0.5 gives 100 + 400
                // × 0.5 = 300 m.
                float distMeters = 100.0f + scale * intervals[i];
                m_TargetCourse[i].Target = new Target(m_SceneManager, new Vector3(0, 0, -distMeters), m_TargetStyle);
                m_TargetCourse[i].Target.Visible = false; // TargetManager is overriden to not allow Draw() on BulletEngine side

                // Labels follow course order, not distance, so the player still has to estimate
                // the range.
                m_TargetCourse[i].Target.TextToShowBelowTarget = "Target " + (i + 1).ToString();
            }

            base.Initialize();

            // Adjust environment heights based on the max target distance.
            // 120 (one target height) added to entire range in case of downhill battlefield.
            AdjustEnvironment(scale + 120, 50);

            // Target 1 becomes the active m_Target that Update scores.
            SetNewTarget(m_TargetCourse[0].Target, false, false);
        }





        public override void Update(DualGameTime gameTime)
        {
            // This is the active target, handle logic.
            if (m_ActiveTargetIndex < m_TargetCourse.Length)
            {
                // Only the single most recent impact is judged, so each shot stands alone on the
                // active target.
                BulletImpact[] impacts = m_Target.GetRecentImpacts(1, false);
                if (impacts.Length > 0)
                {
                    bool isX;
                    int bullseye = m_Target.ScoreBulletImpactBullseye(impacts[0], out isX);

                    // Anything under 10 leaves the index unchanged, so the player keeps firing at
                    // the same target.
                    if (bullseye >= 10)
                    {
                        m_ActiveTargetIndex++;

                        // Setup next target or end the game.
                        Target newTarget = null;
                        if (m_ActiveTargetIndex < m_TargetCourse.Length)
                        {
                            newTarget = m_TargetCourse[m_ActiveTargetIndex].Target;
                        }
                        // After the fifth target, null is passed, and the index now equals the
                        // course length, which SaveHighScore and AllowFire test.
                        SetNewTarget(newTarget, false, false);
                        if (newTarget == null)
                        {
                            m_GameOver = true;
                            SaveHighScore();
                        }
                    }
                }
            }
            else // Just to be safe, null out target when not needed.
            {
                if (m_Target != null)
                {
                    m_Target = null;
                }
            }

            // Update all the targets
            foreach (TargetScore ts in m_TargetCourse)
            {
                // Inactive targets are updated here so that every target is updated exactly once
                // per frame.
                if (ts.Target != m_Target) // m_Target was already updated by the parent class
                    ts.Target.Update(gameTime); // base.Update will do this for active target only.
            }

            base.Update(gameTime);
        }








        protected override void DrawGameHUD(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
        {
            base.DrawGameHUD(spriteBatch, graphicsDevice);

            // Find HUD position and coordinates
            var viewport = graphicsDevice.Viewport;
            var titleSafe = viewport.TitleSafeArea;
            var hudPosition = new Point(titleSafe.Left + graphicsDevice.Viewport.TitleSafeArea.Width / 2,
                                            graphicsDevice.Viewport.TitleSafeArea.Top);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Show briefing text
            if (ViewMode != EViewMode.BulletCam)
            {
                {
                    string headerText = String.Format("Hit the 10-point bullseye on each target to continue.");
                    GameShell.DrawJustifiedText(headerText, hudPosition, GameShell.ETextJustify.CenterTop, Color.White, spriteBatch);
                }
                {
                    string rangeInstructions = String.Format("Hold B to use Range Estimator. Adjust with DPad up/down");
                    GameShell.DrawJustifiedText(rangeInstructions, new Point(hudPosition.X, hudPosition.Y+20), GameShell.ETextJustify.CenterTop, Color.White, spriteBatch);
                }
                {
                    // Shots are summed across all targets, including the one currently being
                    // attempted.
                    int ammoUsed = 0;
                    foreach (TargetScore ts in m_TargetCourse)
                    {
                        ammoUsed += ts.ShotsTaken;
                    }

                    // The course is final once the index passes the last target, and the footer
                    // then turns green.
                    bool isFinal = m_ActiveTargetIndex >= m_TargetCourse.Length;

                    string footerText = String.Format("Targets done: {0}/{1}, Shots: {2} {3}",
                                                        m_ActiveTargetIndex, m_TargetCourse.Length, ammoUsed,
                                                        (isFinal ? "(final)" : ""));
                    Color footerColour = (isFinal ? Color.Green : Color.White);
                    GameShell.DrawJustifiedText(footerText, new Point(hudPosition.X, hudPosition.Y+40), GameShell.ETextJustify.CenterTop, footerColour, spriteBatch);
                }
            }

            spriteBatch.End();

            // All done.
            return;
        }




        // ------ Game-up handling --------

        protected override void OnFire(DualGameTime gameTime)
        {
            {
                // Every shot is charged to the active target; the sum of these counts becomes the
                // saved score.
                m_TargetCourse[m_ActiveTargetIndex].ShotsTaken++;
            }

            base.OnFire(gameTime);
        }


        protected override bool AllowFire()
        {
            // Can't fire with game over or target hit.
            if (m_ActiveTargetIndex >= m_TargetCourse.Length)
            {
                return false;
            }
            if (m_TargetCourse[m_ActiveTargetIndex].BullseyeHit)
            {
                return false;
            }

            return base.AllowFire();
        }






        protected override void SaveHighScore()
        {
            // This only saves a finished course; e.g. 2+1+3+1+1 = 8 shots, so fewer shots means a
            // better score.
            if (m_ActiveTargetIndex >= m_TargetCourse.Length)
            {
                int shotsFired = 0;
                foreach (TargetScore ts in m_TargetCourse)
                {
                    shotsFired += ts.ShotsTaken;
                }

                HighScores.ShootingRangeHighScore newScore = new HighScores.ShootingRangeHighScore(this);
                newScore.Score = shotsFired;
                newScore.Golf_TimeTaken = m_TimeSpentPlaying.TotalSeconds;

                GameShell.GetTheGame().HighScores.SaveHighScore(newScore, m_ActivePlayerIndex);
            }
        }





        // ---------- Private data ----------

        const int NumTargetsNeeded = 5;

        TargetScore[] m_TargetCourse;
        /// <summary>
        /// Runs 0–5; reaching 5 ends the course.
        /// </summary>
        int m_ActiveTargetIndex;

        // A list of all target ranges needed to finish the course
        struct TargetScore
        {
            public Target Target;
            /// <summary>
            /// This is incremented by OnFire and summed by the HUD and SaveHighScore.
            /// </summary>
            public int ShotsTaken;
            /// <summary>
            /// AllowFire refuses fire for the active target while this is true.
            /// </summary>
            public bool BullseyeHit;
        };
    }

}
