/*
 * Runs the zombie wave mode on top of the shooting range game. Each wave places zombie targets at
 * random distances in front of the player. Every frame they walk toward the origin while swaying.
 * A zombie dies when its most recent impact scores as a head shot. When every zombie in a wave is
 * dead, a countdown starts and a fresh magazine is loaded; when the countdown runs out,
 * BeginNextWave sets new difficulty values and SpawnZombies replaces the old targets. A zombie
 * crossing Z > -1 ends the game and saves kills, shots and playing time as the high score, after
 * which AllowFire refuses further shots.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BulletEngine;

namespace ShootingRange
{
	public class ShootingRangeGameZombies : ShootingRangeGame
	{		
		/// <summary>
		/// A struct pairing a range target with its killed flag, so it is always changed in place
		/// through m_Zombies[i] and never through a local copy.
		/// </summary>
		private struct ZombieTarget
		{
			public Target Target;
			public bool bHit;
		}

		// Speed limit Targets so they don't move beyond camera frustum.  We don't want missed target scoring to be affected.
		private const float c_MaxZombieMovementSpeed = 10.0f;
		/// <summary>
		/// Caps only the sway frequency in Update; for example, with m_ZombieSpeed at 6 the sway
		/// still uses 4.
		/// </summary>
		private const float c_MaxZombieRotationSpeed = 4.0f;

		/// <summary>
		/// Null before the first wave and after RemoveZombies; otherwise it holds one entry per
		/// zombie of the current wave, killed ones included.
		/// </summary>
		private ZombieTarget[] m_Zombies;

		// Gameplay statistics
		private int m_ShotsFired;
		private int m_ZombiesKilled;

		// Wave difficulty and timing
		private int m_WaveNumber;
		/// <summary>
		/// Initial values only; BeginNextWave overwrites all four for Beginner, Easy, Medium and
		/// Hard before each wave.
		/// </summary>
		private float m_ZombieSpeed = 1.0f;
		private float m_ZombieSwayAmplitude = 0.25f;
		private float m_MinStartingDistance = 50.0f;
		private float m_MaxStartingDistance = 100.0f;

		/// <summary>
		/// Seconds left before the next wave spawns; it is positive only between clearing a wave
		/// and spawning the next.
		/// </summary>
		private double m_NextWaveCountdown;


		public ShootingRangeGameZombies(PlayerIndex launchPlayer, EGameDifficulty gameDifficulty, Rifle.RifleProperties chosenRifle)
			: base(launchPlayer, EGameType.ZombieHorde, gameDifficulty, chosenRifle, 0, Target.EStyle.Zombie, 0)
		{
			m_EnableBulletCam = false;
			m_EnableBulletCamSuperSloMo = false;

			m_BriefingText = string.Format("Shoot zombie targets in the head to destroy them. Don't let any zombies reach you.\nEach wave of zombies will have more zombies, and they will move faster.\nThe rifle is currently zeroed for {0} meters, hold Y for drop table.\n", chosenRifle.ZeroDistance);
		}

		
		public override void Initialize()
		{
			// The base target is cleared before base.Initialize, so the only targets in this mode
			// are the zombies.
			m_Target = null;
			base.Initialize();
			// Runs after base.Initialize so the first wave is spawned into an initialised game.
			BeginNextWave();
		}


		public override void Update(DualGameTime gameTime)
		{
			if (!m_GameOver)
			{
				// Counts only zombies killed in earlier frames, because a kill in this frame hits
				// `continue` first; a cleared wave is therefore detected one frame after the last
				// kill.
				int numZombiesHit = 0;

				if (m_Zombies != null)
				{
					for (int i = 0; i < m_Zombies.Length; i++)
					{
						if (m_Zombies[i].bHit)
						{
							numZombiesHit++;
							continue;
						}

						// check recent impacts to see if target was head-shot
						BulletImpact[] recentImpacts = m_Zombies[i].Target.GetRecentImpacts(1, false);
						if (recentImpacts.Length > 0
							&& m_Zombies[i].Target.ScoreBulletImpactZombie(recentImpacts[0]))
						{
							// headshot scored!
							m_ZombiesKilled++;
							m_Zombies[i].bHit = true;
							m_Zombies[i].Target.Visible = false;

							// remove from target range - no longer need to track for missed targets.
							m_TargetRange.RemoveTarget(m_Zombies[i].Target);

							continue;
						}

						// Move zombies closer to player position
						Vector3 moveDirection = Vector3.Normalize(Vector3.Zero - m_Zombies[i].Target.Position);
						// The step scales with frame time, e.g. speed 2 at 1/60 s moves about
						// 0.033 units per frame.
						Vector3 moveDelta = m_ZombieSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds * moveDirection;

						float swayFreqScale = MathHelper.Min(m_ZombieSpeed, c_MaxZombieRotationSpeed);
						// Adding i to the phase keeps zombies from swaying in step; the result is
						// an angle in radians, for example up to ±0.25 for the default amplitude.
						float angularSway = m_ZombieSwayAmplitude * (float)Math.Sin(i + swayFreqScale * gameTime.TotalGameTime.TotalSeconds);
						Matrix swayRotation = Matrix.CreateRotationZ(angularSway);

						// rotate about feet
						Matrix toWorld = Matrix.CreateTranslation(0.0f, 0.75f, 0.0f);
						Matrix fromLocal = Matrix.CreateTranslation(0.0f, -0.75f, 0.0f);

						m_Zombies[i].Target.MoveTarget(moveDelta, toWorld * swayRotation * fromLocal);

						// zombie reached the player!
						if (m_Zombies[i].Target.Position.Z > -1.0f)
						{
							m_GameOver = true;
							SaveHighScore();
							break;
						}
					}
				}

				// The else-if keeps a running countdown from being restarted by the cleared-wave
				// check below.
				if (m_NextWaveCountdown > 0)
				{
					// Count down to next wave of zombies
					m_NextWaveCountdown -= gameTime.ElapsedGameTime.TotalSeconds;
					if (m_NextWaveCountdown <= 0)
					{
						BeginNextWave();
					}
				}
				else if (numZombiesHit > 0 && m_Zombies != null && numZombiesHit == m_Zombies.Length)
				{
					// Set timer for next wave, shorter in Trial mode
					m_NextWaveCountdown = 10.0;
					if (GameBase.IsTrialMode)
						m_NextWaveCountdown = 5.0;

					// Give the player a new magazine for the next wave
					m_Rifle.LoadNewMagazine();
				}
			}
			// The base update runs every frame, even after game over.
			base.Update(gameTime);
		}


		protected override void DrawGameHUD(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
		{
			base.DrawGameHUD(spriteBatch, graphicsDevice);


			// Recounts the kills here because Update's count is a local value.
			int remainingZombies = 0;
			if (m_Zombies != null)
			{
				// Count remaining zombies
				int zombiesHit = 0;
				for (int i = 0; i < m_Zombies.Length; i++)
				{
					if (m_Zombies[i].bHit)
					{
						zombiesHit++;
					}
				}

				remainingZombies = m_Zombies.Length - zombiesHit;
			}


			// Render UI elements
			Point canvasPoint = new Point(graphicsDevice.Viewport.TitleSafeArea.Left + graphicsDevice.Viewport.TitleSafeArea.Width / 2, graphicsDevice.Viewport.TitleSafeArea.Top);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			// Briefing
			string briefing = string.Format("Shoot zombies in the head to kill them. Don't let any reach you!");
			GameShell.DrawJustifiedText(briefing, canvasPoint, GameShell.ETextJustify.CenterTop, Color.White, spriteBatch);

			string gameInfoText = string.Format("{0} Zombies killed! {1} Shots fired! {2} Zombies remaining.", m_ZombiesKilled, m_ShotsFired, remainingZombies);
			GameShell.DrawJustifiedText(gameInfoText, new Point(canvasPoint.X, canvasPoint.Y + 20), GameShell.ETextJustify.CenterTop, Color.White, spriteBatch);

			// Game Over?
			if (m_GameOver)
			{
				string gameOverText = string.Format("Game Over");
				GameShell.DrawJustifiedText(gameOverText, new Point(canvasPoint.X, canvasPoint.Y + 60), GameShell.ETextJustify.CenterTop, Color.Green, spriteBatch);
			}
			else if (m_NextWaveCountdown > 0)
			{
				// Rounding up makes 0.3 seconds display as 1, not 0.
				string nextLevelText = String.Format("Next Wave in: {0:F0}...", Math.Ceiling(m_NextWaveCountdown));
				GameShell.DrawJustifiedText(nextLevelText, new Point(canvasPoint.X, canvasPoint.Y + 60), GameShell.ETextJustify.CenterTop, Color.Yellow, spriteBatch);
			}

			spriteBatch.End();
		}


		protected void BeginNextWave()
		{
			// The wave number is incremented first, so the first wave is wave 1.
			m_WaveNumber++;

			// Start out with easier zombies
			switch (GameDifficulty)
			{
				case EGameDifficulty.Beginner:
					m_ZombieSpeed = 0.5f;
					m_ZombieSwayAmplitude = 0.15f;
					m_MinStartingDistance = 75.0f;
					m_MaxStartingDistance = 100.0f;
					break;
				case EGameDifficulty.Easy:
					m_ZombieSpeed = 1.0f;
					m_ZombieSwayAmplitude = 0.20f;
					m_MinStartingDistance = 100.0f;
					m_MaxStartingDistance = 200.0f;
					break;
				case EGameDifficulty.Medium:
					m_ZombieSpeed = 2.0f;
					m_ZombieSwayAmplitude = 0.25f;
					m_MinStartingDistance = 100.0f;
					m_MaxStartingDistance = 300.0f;
					break;
				case EGameDifficulty.Hard:
					m_ZombieSpeed = 3.0f;
					m_ZombieSwayAmplitude = 0.3f;
					m_MinStartingDistance = 100.0f;
					m_MaxStartingDistance = 500.0f;
					break;
				default:
					break;
			}

			// Each wave gets tougher
			m_ZombieSpeed += 0.5f * m_ZombieSpeed * m_WaveNumber;
			m_ZombieSpeed = MathHelper.Min(m_ZombieSpeed, c_MaxZombieMovementSpeed);

			// Limit the aim field of view to the zombies' starting spread
			float minStartingFrustumRadians = 5.0f * MathHelper.Pi / 180.0f;
			// Sets the horizontal aim limit to 1.25 times the 5-degree spawn spread (about 0.109
			// radians) and keeps the vertical limit as it was.
			m_Rifle.MaxAimFOVRadians = new Vector2(minStartingFrustumRadians * 1.25f, m_Rifle.MaxAimFOVRadians.Y);

			m_RifleInput.AimStickSensitivity = 0.5f;

			// add a few more zombies for the next wave
			int newTotalNumZombies = 4 + m_WaveNumber;

			SpawnZombies(newTotalNumZombies,
						 m_MinStartingDistance, m_MaxStartingDistance,
						 minStartingFrustumRadians);
		}

		protected void SpawnZombies(int numZombies, float minDist, float maxDist, float spreadRadians)
		{
			// A new Random on every call, seeded from the clock.
			System.Random rand = new System.Random();

			// The previous wave's targets are torn down before the array is replaced.
			RemoveZombies();

			// Limit Targets to spreading across entire width of starting radius.
			m_Zombies = new ZombieTarget[numZombies];
			for (int i = 0; i < m_Zombies.Length; i++)
			{
				m_Zombies[i] = new ZombieTarget();
				m_Zombies[i].bHit = false;

				// The distance is uniform between minDist and maxDist; the sideways offset is the
				// angle from -spread/2 to +spread/2 times that distance, e.g. ±0.0873 rad at 200
				// gives up to about ±8.7.
				float range = minDist + (float)rand.NextDouble() * (maxDist - minDist);
				float spreadX = (spreadRadians * (0.5f - (float)rand.NextDouble())) * range;

				// clamp target so it doesn't fall off edge of playable area of range
				spreadX = MathHelper.Min(50.0f, MathHelper.Max(-50.0f, spreadX));

				Vector3 startPos = new Vector3(spreadX, 0.0f, -range);

				m_Zombies[i].Target = new Target(m_SceneManager, startPos, Target.EStyle.Zombie);
				AddComponent(m_Zombies[i].Target);

				// add to list of tracked targets on the range
				m_TargetRange.AddTarget(m_Zombies[i].Target);
			}

			// Passes the farthest start distance plus the movement cap.
			AdjustEnvironment(maxDist + c_MaxZombieMovementSpeed, 50.0f);
		}

		private void RemoveZombies()
		{
			// Clears every target the range tracks, not only zombies.
			m_TargetRange.RemoveAllTargets();

			if (m_Zombies != null)
			{
				for (int i = 0; i < m_Zombies.Length; i++)
				{
					RemoveComponent(m_Zombies[i].Target);
					m_Zombies[i].Target.RemoveFromGame();
				}

				m_Zombies = null;
			}
		}

		protected override void OnFire(DualGameTime gameTime)
		{
			// track shots
			m_ShotsFired++;

			base.OnFire(gameTime);
		}

		protected override bool AllowFire()
		{
			if (m_GameOver)
				return false;

			return base.AllowFire();
		}

		/// <summary>
		/// SaveHighScore does nothing until m_GameOver is set.
		/// </summary>
		protected override void SaveHighScore()
		{
			// Only log score once the game is over
			if (m_GameOver)
			{
				HighScores.ShootingRangeHighScore highScore = new HighScores.ShootingRangeHighScore(this);

				highScore.Score = m_ZombiesKilled;
				highScore.Zombies_ShotsFired = m_ShotsFired;
				highScore.Zombies_TimeTaken = m_TimeSpentPlaying.TotalSeconds;

				GameShell.GetTheGame().HighScores.SaveHighScore(highScore, m_ActivePlayerIndex);
			}
		}

	}
}
