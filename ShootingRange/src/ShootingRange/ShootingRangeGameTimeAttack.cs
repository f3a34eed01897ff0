/*
 * Runs the timed mode, where ten shots must be fired within one minute at a distance set by
 * difficulty. The timer only advances after the first aim and while AllowFire permits shooting.
 * Each frame Update rescores the target's recent impacts, and it ends the game once IsFinalScore
 * holds. IsFinalScore joins AllowFire with the flight state of the last projectile, so the game
 * ends only after the final bullet has landed. OnFire counts shots and turns the bullet cam on for
 * the last one. SaveHighScore then records the score, the X count and the time left.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BulletEngine;
using GameStateManagement;

namespace ShootingRange
{
    public class ShootingRangeGameTimeAttack : ShootingRangeGame
    {
        // ---------- Construction / init ----------

        public ShootingRangeGameTimeAttack
        (
            PlayerIndex launchPlayer,
            EGameDifficulty gameDifficulty,
            Rifle.RifleProperties chosenRifle
        )
            : base(launchPlayer, EGameType.TimeAttack, gameDifficulty, chosenRifle, targetDist: 200, targetStyle: Target.EStyle.Bullseye, altitudeMeters: 0)
        {
            // Both flags start off so that early shots don't switch the view; OnFire turns them on
            // for the tenth shot only.
            m_EnableBulletCam = false; // disable auto-switch on fire (score after target hit)
            m_EnableBulletCamSuperSloMo = false;

            // Initialise custom target distance.
            switch (GameDifficulty)
            {
                // These values override the distance given to the base constructor; any other
                // difficulty leaves m_TargetDist unchanged.
                case EGameDifficulty.Beginner:
                    m_TargetDist = 100;
                    break;
                case EGameDifficulty.Easy:
                    m_TargetDist = 200;
                    break;
                case EGameDifficulty.Medium:
                    m_TargetDist = 300;
                    break;
                case EGameDifficulty.Hard:
                    m_TargetDist = 500;
                    break;
            }

            // Get handedness info for user instructions
            RifleInput.EHandedness handedness = RifleInput.EHandedness.RightHanded;
            // Handedness only changes which shoulder button the briefing names; with no player
            // data the default is right-handed, so the briefing says Left.
            GamePlayerData playerData = Game.GetPlayerData(m_ActivePlayerIndex);
            if (playerData != null)
            {
                handedness = (playerData.GlobalSettings.LeftHanded) ? RifleInput.EHandedness.LeftHanded : RifleInput.EHandedness.RightHanded;
            }

            // This is built after the switch so that {1} shows the distance for the difficulty; F0
            // drops decimals, e.g. "300 meters".
            m_BriefingText = String.Format
            (
                "Fire {0} shots with this rifle at {1:F0} meters in {2} seconds.\n"
                +"The rifle is currently zeroed for {3} meters, hold Y for drop table.\n"
                +"The timer starts with first aim; press {4} Shoulder to aim.\n",
                m_NumShotsAllowed, m_TargetDist, m_TimeLimit.TotalSeconds,
                chosenRifle.ZeroDistance,
                (handedness == RifleInput.EHandedness.RightHanded) ? "Left" : "Right"
            );
        }

        public override void Initialize()
        {
            base.Initialize();

            // This is set after base.Initialize so that the label lands on the target the base has
            // set up, e.g. "500 m" on Hard.
            m_Target.TextToShowBelowTarget = m_TargetDist.ToString() + " m";
        }


        // ---------- Update / draw ----------

        public override void Update(DualGameTime gameTime)
        {
            // Stop timer once game is over. Yes this is a redundant check in `if`, but clean code.
            if ((!m_GameOver) && m_HasAimed && AllowFire())
            {
                // Once ten shots are taken or the limit is reached, AllowFire returns false and
                // the timer freezes; the last frame can push elapsed time slightly past 60 s.
                m_TimeElapsed = m_TimeElapsed.Add(gameTime.ElapsedGameTime);
            }

            // Collect impacts and calculate the score.
            if (!m_GameOver)
            {
                // The score is rebuilt from zero every frame over at most the last ten impacts, so
                // no impact is ever counted twice.
                BulletImpact[] impacts = m_Target.GetRecentImpacts(m_NumShotsAllowed, false);
                m_Score = 0;
                m_ScoreX = 0;
                for (int i = 0; i < impacts.Length; i++)
                {
                    bool isX;
                    m_Score += m_Target.ScoreBulletImpactBullseye(impacts[i], out isX);
                    if (isX) { m_ScoreX++; }
                }

                // Setting m_GameOver stops both the timer and the rescoring, so SaveHighScore and
                // the switch to close-up happen once.
                if (IsFinalScore())
                {
                    m_GameOver = true;
                    SaveHighScore();
                    m_ViewMode = EViewMode.TargetCloseUp;
                }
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

            // The HUD lines are centred horizontally on the title-safe area and stacked 20 pixels
            // apart from its top.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Remaining shots and timer. Calculate time and format it nicely.
            {
                string headerText = String.Format("Fire {0} shots with this rifle at {1:F0} m in {2} seconds. Timer starts with first aim.", m_NumShotsAllowed, m_TargetDist, m_TimeLimit.TotalSeconds);
                GameShell.DrawJustifiedText(headerText, hudPosition, GameShell.ETextJustify.CenterTop, Color.White, spriteBatch);

                // Decide timer colour.
                Color timerColour = Color.White;
                // Example: 60 − 47.2 = 12.8 s shows Khaki; at 4 s the second check overrides it to
                // Red.
                double timeRemaining = m_TimeLimit.TotalSeconds - m_TimeElapsed.TotalSeconds;
                if (timeRemaining <= 15) timerColour = Color.Khaki;
                if (timeRemaining <= 5) timerColour = Color.Red;

                string footerText = String.Format("{0:F1} s remaining. {1}/{2} shots fired",
                                                timeRemaining, m_NumShotsTaken, m_NumShotsAllowed);
                GameShell.DrawJustifiedText(footerText, new Point(hudPosition.X, hudPosition.Y + 20), GameShell.ETextJustify.CenterTop, timerColour, spriteBatch);
            }

            // Score.
            {
                // This is the same test Update uses to end the game, so green "final" appears when
                // scoring has stopped.
                bool isFinal = IsFinalScore();
                string finalTag = (isFinal ? " final" : "");
                Color scoreColour = (isFinal ? Color.Green : Color.White);

                string scoreString = String.Format("Score: {0} ({1} X){2}", m_Score, m_ScoreX, finalTag);
                GameShell.DrawJustifiedText(scoreString, new Point(hudPosition.X, hudPosition.Y + 40), GameShell.ETextJustify.CenterTop, scoreColour, spriteBatch);
            }

            spriteBatch.End();

            // All done.
            return;
        }




        // ------ Game-up handling --------

        protected override void OnAim()
        {
            // The first aim starts the timer; later aims change nothing here.
            m_HasAimed = true;
            base.OnAim();
        }


        protected override void OnFire(DualGameTime gameTime)
        {
            m_NumShotsTaken++;
            // Only the tenth shot enables bullet cam and super slow motion, so the final hit is
            // watched.
            if (m_NumShotsTaken == m_NumShotsAllowed)
            {
                m_EnableBulletCam = true;
                m_EnableBulletCamSuperSloMo = true;
            }

            base.OnFire(gameTime);
        }


        protected override bool AllowFire()
        {
            // A shot limit or the time limit blocks fire before the base's own checks are
            // consulted.
            if (m_NumShotsTaken >= m_NumShotsAllowed || m_TimeElapsed >= m_TimeLimit)
            {
                return false;
            }

            return base.AllowFire();
        }


        protected override bool AllowZeroAdjustment()
        {
            // This mode always permits zero adjustment.
            return true;
        }


        protected override void SaveHighScore()
        {
            // This only saves after game over; the time left is stored, e.g. 60 − 41.5 = 18.5 s.
            if (m_GameOver)
            {
                double timeRemaining = m_TimeLimit.TotalSeconds - m_TimeElapsed.TotalSeconds;
                HighScores.ShootingRangeHighScore newScore = new HighScores.ShootingRangeHighScore(this);
                newScore.Score = m_Score;
                newScore.TimeAttack_NumX = m_ScoreX;
                newScore.TimeAttack_TimeRemaining = timeRemaining;

                GameShell.GetTheGame().HighScores.SaveHighScore(newScore, m_ActivePlayerIndex);
            }
        }






        // ---------- Private helpers ----------

        // Time attack: Score is final only after most recent fired projectile has been destroyed.
        protected bool IsFinalScore()
        {
            // While the last fired projectile is still enabled, its impact may still add points,
            // so the score is not final yet.
            if ((m_Rifle != null) && (m_Rifle.FiredProjectile != null) && m_Rifle.FiredProjectile.Enabled)
            {
            	return false;
            }

            return !AllowFire() &&      // Allow fire also denies it in time-attack when over by time, limit or target hit.
                (m_TimeElapsed.Ticks > 0);  // But the game must have been played to return this true.
        }



        // ---------- Private data ----------

        // constant settings
        readonly TimeSpan m_TimeLimit = new TimeSpan(0, 1, 0); // 1 min
        /// <summary>
        /// The shot limit is fixed at ten, alongside the one-minute limit above.
        /// </summary>
        readonly int m_NumShotsAllowed = 10;

        // per-game data
        bool m_HasAimed;
        /// <summary>
        /// This only grows in Update, and only after the first aim.
        /// </summary>
        TimeSpan m_TimeElapsed = new TimeSpan(0);
        int m_NumShotsTaken;

        int m_Score;
        int m_ScoreX;
    }
}
