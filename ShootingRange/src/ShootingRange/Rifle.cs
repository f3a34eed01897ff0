/*
 * Models a rifle as a scene object. It keeps the trigger, chamber, magazine and aim state, and
 * spawns a Projectile child component on each shot. The constructor randomizes the trigger sear
 * and reset points and precomputes a drop table by firing a throwaway projectile along the zeroed
 * bore. Reloads are timed by their sounds: ChamberNewRound or LoadNewMagazine start a bolt-cycle
 * or magazine sound, and UpdateChamberState, called from every Update, finishes the transition
 * once that sound has stopped. Aim is two angles clamped to a field of view and turned into
 * m_LocalRotation, and recoil nudges the aim after each shot.
 */
using System;
using System.Collections.Generic;
using BulletEngine;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace ShootingRange {
	public class Rifle : SceneObject {
		/// <summary>
		/// Tuning values for one rifle model. Only Name is readonly. The presets below are shared
		/// static instances, so changing a field on one changes it for every rifle built from that
		/// preset.
		/// </summary>
		public class RifleProperties {
			public readonly string Name;
			public float SightBoreHeight;
			public float BarrelTwistDist;
			public EActionType Action;
			public int MagazineCapacity;
			public float BarrelLength;
			/// <summary>
			/// The constructor jitters this value and TriggerResetPosition by up to plus or minus
			/// TriggerSearVariance per rifle instance. This class only stores and exposes the
			/// results.
			/// </summary>
			public float TriggerSearPosition;
			public float TriggerSearVariance;
			public float TriggerResetPosition;
			/// <summary>
			/// Full width of the random shot cone. Fire scales a point in the unit disc by half of
			/// this value.
			/// </summary>
			public float AccuracyRadians;
			/// <summary>
			/// Recoil kick per shot is between 0.5 and 1.0 times this value, see ApplyRecoil.
			/// </summary>
			public float RecoilMaxRadians;
			public int ZeroDistance;
			public int EffectiveRange;
			/// <summary>
			/// Initial vertical offset between the sight line and the bore, copied into
			/// m_AimToBoreDelta.Y.
			/// </summary>
			public float ZeroBoreAimAngleRadians;
			public Reticle.EStyle ReticleStyle;
			public Projectile.ProjProperties Projectile;
			public string SilhouetteTextureName;

			public RifleProperties(string name, float sightHeight, float barrelTwist, EActionType action, int magCap, float barrel,
					float searPos, float searVar, float resetPos, float accuracyRad, float recoilRad,
					int zeroDist, int effectiveRange, float zeroAngleRad, Reticle.EStyle reticle, Projectile.ProjProperties proj, string silhouetteTexName) {
				this.Name = name;
				this.SightBoreHeight = sightHeight;
				this.BarrelTwistDist = barrelTwist;
				this.Action = action;
				this.MagazineCapacity = magCap;
				this.BarrelLength = barrel;
				this.TriggerSearPosition = searPos;
				this.TriggerSearVariance = searVar;
				this.TriggerResetPosition = resetPos;
				this.AccuracyRadians = accuracyRad;
				this.RecoilMaxRadians = recoilRad;
				this.ZeroDistance = zeroDist;
				this.EffectiveRange = effectiveRange;
				this.ZeroBoreAimAngleRadians = zeroAngleRad;
				this.ReticleStyle = reticle;
				this.Projectile = proj;
				this.SilhouetteTextureName = silhouetteTexName;
			}
		};
		/// <summary>
		/// Only SemiAuto chambers the next round inside Fire. BoltAction and SingleShot can be
		/// chambered by ChamberNewRound even with an empty magazine.
		/// </summary>
		public enum EActionType {
			SingleShot,		// single shot, manually loaded automatically at launch
			BoltAction,		// bolt action single shot
			SemiAuto,		// each pull will fire, load with each pull
			FullAuto,
		};
		/// <summary>
		/// ChamberReloading and ChamberMagReloading are transient. UpdateChamberState resolves them
		/// when their sound finishes.
		/// </summary>
		public enum EChamberState {
			ChamberEmpty,
			ChamberLoaded,
			ChamberSpent,
			ChamberReloading,
			ChamberMagReloading,
		};
		/// <summary>
		/// TriggerPulledFired blocks further shots until ResetTrigger returns the trigger to
		/// TriggerReleased.
		/// </summary>
		public enum ETriggerState {
			TriggerPulled,
			TriggerPulledFired,
			TriggerReleased
		};

		/// <summary>
		/// Loudness values passed to SoundManager.PlayEffect for each mechanical sound.
		/// </summary>
		public const int DecibelsGunshot = 160;
		public const int DecibelsBoltCycleAuto = 120;
		public const int DecibelsBoltCycleManual = 100;
		public const int DecibelsMagReload = 100;
		public const int DecibelsScopeClick = 80;

		// Rifle Presets
		#region PRESETS
		public static Rifle.RifleProperties Rifle_AR15_16In = new Rifle.RifleProperties("M16",
			Units.ConvertInToM(2.5f), Units.ConvertInToM(9.0f), Rifle.EActionType.SemiAuto, 20, Units.ConvertInToM(16.0f),
			0.8f, 0.05f, 0.25f,
			Units.ConvertMOAToRad(1.0f), 0.002f,
			100, 600,
			0.0012f, Reticle.EStyle.MilDot_4x, Projectile.Bullet_223_M193, @"Texture/Rifle_M16A4_Scope");
		public static Rifle.RifleProperties Rifle_AR15_16In_ACOG = new Rifle.RifleProperties("M16",
			Units.ConvertInToM(2.5f), Units.ConvertInToM(9.0f), Rifle.EActionType.SemiAuto, 30, Units.ConvertInToM(16.0f),
			0.8f, 0.05f, 0.25f,
			Units.ConvertMOAToRad(1.0f), 0.002f,
			100, 600,
			0.0012f, Reticle.EStyle.ACOG_M193, Projectile.Bullet_223_M193, @"Texture/Rifle_M16A4_ACOG");
		
		public static Rifle.RifleProperties Rifle_M24_24In = new Rifle.RifleProperties("M24",
			Units.ConvertInToM(1.5f), Units.ConvertInToM(11.25f), Rifle.EActionType.BoltAction, 5, Units.ConvertInToM(24.0f),
			0.25f, 0.01f, 0.15f,
			Units.ConvertMOAToRad(0.35f), 0.004f,
			200, 1000,
			0.0018f, Reticle.EStyle.MilDot_10x, Projectile.Bullet_M118_LR, @"Texture/Rifle_M24");
		
		public static Rifle.RifleProperties Rifle_M110_20In = new Rifle.RifleProperties("M110",
			Units.ConvertInToM(1.5f), Units.ConvertInToM(11.25f), Rifle.EActionType.SemiAuto, 10, Units.ConvertInToM(20.0f),
			0.35f, 0.01f, 0.15f,
			Units.ConvertMOAToRad(0.65f), 0.003f,
			200, 900,
			0.0019f, Reticle.EStyle.MilDot_10x, Projectile.Bullet_M118_LR, @"Texture/Rifle_M110");
		
		public static Rifle.RifleProperties Rifle_AI_AWSM_27In = new Rifle.RifleProperties("AI AWSM",
			Units.ConvertInToM(1.5f), Units.ConvertInToM(11.0f), Rifle.EActionType.BoltAction, 4, Units.ConvertInToM(27.0f),
			0.25f, 0.01f, 0.15f,
			Units.ConvertMOAToRad(0.35f), 0.006f,
			300, 1500,
			0.0025f, Reticle.EStyle.MilDot_10x, Projectile.Bullet_338_Lapua_300_SMK, @"Texture/Rifle_AI_AWSM");
		
		/// <summary>
		/// A MagazineCapacity of 0 leaves the magazine empty from the start. Each ChamberNewRound
		/// then loads one round through the SingleShot branch without consuming anything.
		/// </summary>
		public static Rifle.RifleProperties Rifle_AR50_31In = new Rifle.RifleProperties("AR-50",
			Units.ConvertInToM(2.5f), Units.ConvertInToM(15.0f), Rifle.EActionType.SingleShot, 0, Units.ConvertInToM(31.0f),
			0.4f, 0.05f, 0.05f,
			Units.ConvertMOAToRad(1.0f), 0.01f,
			300, 2500,
			0.0022f, Reticle.EStyle.MilDot_25x, Projectile.Bullet_50BMG_AMAX, @"Texture/Rifle_AR50");
		
		/// <summary>
		/// Zero distance and effective range are both 50 for this preset.
		/// </summary>
		public static Rifle.RifleProperties Rifle_22LR_20In = new Rifle.RifleProperties(".22 Target",
			Units.ConvertInToM(1.5f), Units.ConvertInToM(16.0f), Rifle.EActionType.BoltAction, 10, Units.ConvertInToM(20.0f),
			0.25f, 0.05f, 0.25f,
			Units.ConvertMOAToRad(0.5f), 0.001f,
			50, 50,
			0.0026f, Reticle.EStyle.MilDot_4x, Projectile.Bullet_22_36HP, @"Texture/Rifle_22_Target");
		
		public static Rifle.RifleProperties Rifle_22LR_20In_SubSonic = new Rifle.RifleProperties(".22 SubSonic",
			Units.ConvertInToM(1.5f), Units.ConvertInToM(9.0f), Rifle.EActionType.SemiAuto, 10, Units.ConvertInToM(20.0f),
			0.35f, 0.05f, 0.25f,
			Units.ConvertMOAToRad(0.5f), 0.001f,
			50, 200,
			0.0028f, Reticle.EStyle.MilDot_4x, Projectile.Bullet_22_60_SubSonic, @"Texture/Rifle_22_Target");
		#endregion
		// End Rifle Presets

		protected RifleProperties m_Properties = null;
		private EChamberState m_LoadedState = EChamberState.ChamberEmpty;
		private ETriggerState m_TriggerState = ETriggerState.TriggerReleased;
		/// <summary>
		/// Counts only rounds still in the magazine, not the one in the chamber.
		/// </summary>
		private int m_MagazineRoundsLoaded = 0;
		private float m_TriggerSearPosition;
		private float m_TriggerResetPosition;

		/// <summary>
		/// Total aim span in radians, horizontal 15° and vertical 30°. AdjustAim allows half of
		/// each on either side, which is ±7.5° and ±15°.
		/// </summary>
		private Vector2 m_MaxAimFOV = new Vector2(MathHelper.ToRadians(15.0f), MathHelper.ToRadians(30.0f));
		private Vector2 m_Aim = Vector2.Zero;

		/// <summary>
		/// Angular offset from the sight line to the bore, applied to both the drop table and each
		/// shot. ChangeBoreAimOffsetAngle accumulates into it.
		/// </summary>
		private Vector2 m_AimToBoreDelta = Vector2.Zero;
		private float m_Altitude = 0.0f;
		private Projectile.TrajectoryPoint[] m_DropTable = null;
		/// <summary>
		/// Only the most recent shot is kept. Fire removes the previous one before spawning a new
		/// one.
		/// </summary>
		private Projectile m_FiredProjectile = null;
		Random randGen = new Random();

		private SoundEffect m_GunshotSound;
		private SoundEffect m_CycleBoltAutoSound;
		private SoundEffect m_CycleBoltManualSound;
		private SoundEffect m_MagReloadSound;
		private SoundEffect m_ScopeAdjustClickSound;
		/// <summary>
		/// Playback handles whose Stopped state tells UpdateChamberState that a reload has
		/// finished.
		/// </summary>
		private SoundManager.SoundEffectPlayState m_CycleBoltSoundState = null;
		private SoundManager.SoundEffectPlayState m_MagReloadSoundState = null;

		public bool IsLoaded { get { return m_LoadedState == EChamberState.ChamberLoaded; } }
		/// <summary>
		/// True while loaded or while a reload is in progress. False when the chamber is empty or
		/// spent.
		/// </summary>
		public bool IsLoading {
			get {
				return m_LoadedState == EChamberState.ChamberLoaded || m_LoadedState == EChamberState.ChamberReloading
					|| m_LoadedState == EChamberState.ChamberMagReloading;
			}
		}
		public int MagazineCount { get { return m_MagazineRoundsLoaded; } }
		public float TriggerSearPosition { get { return m_TriggerSearPosition; } }
		public float TriggerResetPosition { get { return m_TriggerResetPosition; } }
		public Projectile FiredProjectile { get { return m_FiredProjectile; } }

		public RifleProperties Properties { get { return m_Properties; } }
		public float Altitude { get { return m_Altitude; } }
		public Projectile.TrajectoryPoint[] DropTable { get { return m_DropTable; } }

		public Vector2 MaxAimFOVRadians { get { return m_MaxAimFOV; } set { m_MaxAimFOV = value; } }

		private LineGraph m_ProjectileGraph = null;
		/// <summary>
		/// Compared against the projectile's downrange distance |Z|. Each graph sample advances it
		/// by 25, and each Update also adds the elapsed seconds, so roughly one sample is taken per
		/// 25 m of travel.
		/// </summary>
		private double m_DistLastGraphAddition = 0;

		public Rifle(SceneManager scene, RifleProperties props, int altitudeMeters, Vector3 dropTableWindVelocity) :
			base(scene, 0) {
			m_Properties = props;
			m_Altitude = altitudeMeters;
			// Capacity minus one because the chamber starts loaded. For example, 20 gives 19 in
			// the magazine plus 1 chambered. Max keeps capacity 0 at 0.
			m_MagazineRoundsLoaded = Math.Max(0, m_Properties.MagazineCapacity - 1);
			m_LoadedState = EChamberState.ChamberLoaded;		// Chamber always starts out loaded
			m_Aim = Vector2.Zero;
			m_AimToBoreDelta = Vector2.Zero;
			m_AimToBoreDelta.Y = m_Properties.ZeroBoreAimAngleRadians;
			// (Next() % 257 - 128) / 128 lies in [-1, 1]. With sear 0.8 and variance 0.05, the
			// result is between 0.75 and 0.85.
			m_TriggerSearPosition = m_Properties.TriggerSearPosition + (m_Properties.TriggerSearVariance * (randGen.Next() % 257 - 128) / 128f);
			m_TriggerResetPosition = m_Properties.TriggerResetPosition + (m_Properties.TriggerSearVariance * (randGen.Next() % 257 - 128) / 128f);

			// Must run after m_AimToBoreDelta.Y is set, since the table is computed along the
			// zeroed bore.
			GenerateDropTable(dropTableWindVelocity);
		}
		public override void RemoveFromGame() {
			m_FiredProjectile = null;
			base.RemoveFromGame();
		}
		public override void Initialize() {
			base.Initialize();
		}
		/// <summary>
		/// Until this runs, the sound fields are null. ChamberNewRound and LoadNewMagazine then
		/// skip their sounds, and UpdateChamberState completes those reloads on the next Update.
		/// </summary>
		protected override void LoadContent(GraphicsDevice GraphicsDevice) {
			m_GunshotSound = Game.Content.Load<SoundEffect>(@"Sound/RifleShot");
			m_CycleBoltAutoSound = Game.Content.Load<SoundEffect>(@"Sound/CycleBoltAuto");
			m_CycleBoltManualSound = Game.Content.Load<SoundEffect>(@"Sound/CycleBoltManual");
			m_MagReloadSound = Game.Content.Load<SoundEffect>(@"Sound/MagReplace");
			m_ScopeAdjustClickSound = Game.Content.Load<SoundEffect>(@"Sound/LowTick");


			m_ProjectileGraph = new LineGraph(100, GraphicsDevice);

			base.LoadContent(GraphicsDevice);
		}
		protected override void UnloadContent() {
		}

		public override void Update(DualGameTime gameTime) {
			// Update projectile graph
			if (m_FiredProjectile != null && Math.Abs(m_FiredProjectile.Position.Z) < 2000.0f) {
				m_DistLastGraphAddition += gameTime.ElapsedGameTime.TotalSeconds;
				// Catches up on every 25 m step passed since the last frame. For example, with |Z|
				// = 80 and the accumulator at 0.016, samples are taken at 0.016, 25.016, 50.016
				// and 75.016, leaving 100.016.
				while (m_DistLastGraphAddition < Math.Abs(m_FiredProjectile.Position.Z)) {
					m_ProjectileGraph.AddValue(m_FiredProjectile.Position.Y);
					m_DistLastGraphAddition += 25.0;
				}
			}

			// Chamber transitions and the aim rotation are refreshed before the base update.
			UpdateChamberState();
			UpdateLocalRotation();
			base.Update(gameTime);
		}
		public override void Draw(DualGameTime gameTime, GraphicsDevice GraphicsDevice) {
			// Draw projectile graph
			if (GameShell.EnableDiagnostics) {
				float mean, min, max;
				m_ProjectileGraph.GetMinMaxMean(out min, out max, out mean);

				Rectangle drawRect = new Rectangle(200, 110, GraphicsDevice.Viewport.Width - 200, 90);
				// Adding 1 to max keeps the vertical range non-zero when every sample is equal.
				m_ProjectileGraph.Draw(GraphicsDevice, drawRect, Color.Red, min, max + 1, false);

			}
			base.Draw(gameTime, GraphicsDevice);
		}
		void UpdateLocalRotation() {
			// Pitch by Aim.Y, then yaw by -Aim.X. Starting from XNA's -Z forward, positive Y tilts
			// the aim up and positive X turns it toward +X.
			m_LocalRotation = Matrix.CreateRotationX(m_Aim.Y) * Matrix.CreateRotationY(-m_Aim.X);
		}

		/// <summary>
		/// Simulates one shot with no dispersion, no recoil and the given wind, then removes the
		/// temporary projectile. The three GetDropTable results are concatenated in call order,
		/// with wider spacing at longer range.
		/// </summary>
		void GenerateDropTable(Vector3 windVelocity) {
			Matrix boreAdjustment = Matrix.CreateRotationX(m_AimToBoreDelta.Y) * Matrix.CreateRotationY(-m_AimToBoreDelta.X);
			float speed = AdjustMuzzleVelocity(m_Properties.Projectile, m_Properties.BarrelLength);
			Vector3 pos = m_Position;
			Vector3 normDir = GetSightAimVector();
			normDir.Normalize();
			normDir = Vector3.TransformNormal(normDir, boreAdjustment);
			normDir = normDir * speed;
			Projectile tempProjectile = new Projectile(m_SceneManager, pos, normDir, windVelocity, m_Altitude, m_Properties.BarrelTwistDist, new DualGameTime(), m_Properties.Projectile, 3000.0f, 150.0f, true);
			List<Projectile.TrajectoryPoint> dt = tempProjectile.GetDropTable(0, 75, 25, m_Properties.SightBoreHeight, true, false);
			List<Projectile.TrajectoryPoint> dtSupplement = tempProjectile.GetDropTable(100, 1500, 100, m_Properties.SightBoreHeight, true, false);
			List<Projectile.TrajectoryPoint> dtFinal = tempProjectile.GetDropTable(2000, 2500, 500, m_Properties.SightBoreHeight, true, false);
			dt.AddRange(dtSupplement);
			dt.AddRange(dtFinal);
			m_DropTable = dt.ToArray();

			tempProjectile.RemoveFromGame();
		}

		/// <summary>
		/// Returns true only when a shot is actually spawned. A call with the trigger released
		/// first moves it to pulled, and a shot needs both a loaded chamber and the pulled (not yet
		/// fired) trigger state.
		/// </summary>
		public bool Fire(DualGameTime fireTime, Vector3 windVelocity, float maxTargetDist) {
			// Pulling the trigger wasn't enough, but now it is!
			if (m_TriggerState == ETriggerState.TriggerReleased) {
				m_TriggerState = ETriggerState.TriggerPulled;
			}

			// Respond to firing request, but only if chamber is loaded
			if (m_LoadedState == EChamberState.ChamberLoaded && m_TriggerState == ETriggerState.TriggerPulled) {
				// Remove the previous projectile if it exists
				if (m_FiredProjectile != null) {
					RemoveComponent(m_FiredProjectile);
					m_FiredProjectile.RemoveFromGame();
					m_FiredProjectile = null;
				}

				// Refreshes the rotation so the shot uses the latest aim rather than the one from
				// the last Update.
				UpdateLocalRotation();
				Matrix boreToAimMatrix = Matrix.CreateRotationX(m_AimToBoreDelta.Y) * Matrix.CreateRotationY(-m_AimToBoreDelta.X);
				// Each component lies in [-1, 1]. Points outside the unit circle are pulled onto
				// it, then scaled. With 1 MOA (about 0.000291 rad), the deviation is at most about
				// 0.000145 rad.
				Vector2 accuracyAdjust = new Vector2((randGen.Next() % 257 - 128) / 128f, (randGen.Next() % 257 - 128) / 128f);
				float accuracyAdjLen = accuracyAdjust.Length();
				if (accuracyAdjLen > 1.0f) { accuracyAdjust /= accuracyAdjLen; }
				accuracyAdjust *= m_Properties.AccuracyRadians / 2f;

				// Diagnostics mode fires with no dispersion.
				if (GameShell.EnableDiagnostics) {
					accuracyAdjust = Vector2.Zero;
				}

				Matrix firedRotation = Matrix.CreateRotationX(accuracyAdjust.Y) * Matrix.CreateRotationY(accuracyAdjust.X);
				float speed = AdjustMuzzleVelocity(m_Properties.Projectile, m_Properties.BarrelLength);
				Vector3 pos = m_Position;
				Vector3 normDir = GetSightAimVector();
				normDir.Normalize();
				// The bore offset is applied first, then the random dispersion.
				normDir = Vector3.TransformNormal(normDir, boreToAimMatrix);
				normDir = Vector3.TransformNormal(normDir, firedRotation);
				normDir = normDir * speed;
				m_FiredProjectile = new Projectile(m_SceneManager, pos, normDir, windVelocity, m_Altitude, m_Properties.BarrelTwistDist,
						fireTime, m_Properties.Projectile, maxTargetDist, 50f, false);

				AddComponent(m_FiredProjectile);

				// Marking the trigger as fired stops repeat shots until ResetTrigger is called.
				m_TriggerState = ETriggerState.TriggerPulledFired;
				m_LoadedState = EChamberState.ChamberSpent;

				// load automatically if semiauto
				if (m_Properties.Action == EActionType.SemiAuto) {
					// Starts the next bolt cycle at once. The chamber only becomes loaded again
					// when that sound ends.
					ChamberNewRound(false);
				}

				// Restarts the trajectory graph for the new shot.
				m_ProjectileGraph.ClearValues();
				m_DistLastGraphAddition = 0.0;

				ApplyRecoil();

				// play gunshot sound at the muzzle of the rifle
				Vector3 muzzlePos = m_Position;
				// The muzzle is placed along -Z by barrel length, whatever the current aim.
				muzzlePos.Z -= m_Properties.BarrelLength;
				GameShell.GetTheGame().SoundManager.PlayEffect(m_GunshotSound, muzzlePos, DecibelsGunshot, false);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Scales the reference velocity by the square root of the barrel-length ratio, with a
		/// floor of 0.1. Any gain above the reference is compressed to the square root of 10 times
		/// the excess. For example, 800 m/s at 20 in with a 16 in barrel gives 715.5, and with 24
		/// in gives 876.4, compressed to about 827.6.
		/// </summary>
		public static float AdjustMuzzleVelocity(Projectile.ProjProperties proj, float barrelLength) {
			float originalMuzzleVelocity = proj.MuzzleVelocityMps;
			float muzzleVelocityBarrelLen = proj.MuzzleVelocityBarrelLength;
			float lenDivision = barrelLength / muzzleVelocityBarrelLen;
			float muzzleVelocityScale = (float)Math.Max(0.1, Math.Sqrt(lenDivision));
			float scaledMuzzleVelocity = muzzleVelocityScale * originalMuzzleVelocity;
			if (scaledMuzzleVelocity > originalMuzzleVelocity) {
				scaledMuzzleVelocity = (float)(originalMuzzleVelocity + Math.Sqrt(10.0f * (scaledMuzzleVelocity - originalMuzzleVelocity)));
			}
			return scaledMuzzleVelocity;
		}

		/// <summary>
		/// Centers the aim and fires with no wind and a 3000 m limit. It is still subject to the
		/// trigger and chamber state.
		/// </summary>
		public bool TestFire(DualGameTime fireTime) {
			ResetAim();
			return this.Fire(fireTime, Vector3.Zero, 3000.0f);
		}

		public void ResetTrigger() {
			m_TriggerState = ETriggerState.TriggerReleased;
		}

		/// <summary>
		/// Priority order: take a magazine round, else start a magazine change if allowed and the
		/// rifle has a magazine, else hand-load for BoltAction or SingleShot. Otherwise the chamber
		/// stays empty.
		/// </summary>
		public void ChamberNewRound(bool loadMagazineIfNeeded) {
			if (m_LoadedState == EChamberState.ChamberReloading || m_LoadedState == EChamberState.ChamberMagReloading) {
				// A pending reload is never restarted or duplicated.
				return;		// Don't load since there's an existing reload request
			}

			// Any round already chambered is discarded here, and a magazine round is consumed in
			// its place.
			m_LoadedState = EChamberState.ChamberEmpty;
			// Is there a round in the magazine?
			if (m_MagazineRoundsLoaded > 0) {
				m_MagazineRoundsLoaded--;
				m_LoadedState = EChamberState.ChamberReloading;
			} else if (m_Properties.MagazineCapacity > 0 && loadMagazineIfNeeded) {
				m_LoadedState = EChamberState.ChamberMagReloading;
			} else if (m_Properties.Action == EActionType.BoltAction || m_Properties.Action == EActionType.SingleShot) {
				m_LoadedState = EChamberState.ChamberReloading;
			}

			switch (m_LoadedState) {
				case EChamberState.ChamberReloading: {
						// do a bolt cycle
						Vector3 breechPos = m_Position;
						// Bolt sounds play from the middle of the barrel.
						breechPos.Z -= m_Properties.BarrelLength / 2f;
						switch (m_Properties.Action) {
							case EActionType.SemiAuto:
							case EActionType.FullAuto:
								if (m_CycleBoltAutoSound != null) {
									m_CycleBoltSoundState = GameShell.GetTheGame().SoundManager.PlayEffect(m_CycleBoltAutoSound, breechPos, DecibelsBoltCycleAuto, false);
								}
								break;
							case EActionType.SingleShot:
							case EActionType.BoltAction:
								if (m_CycleBoltManualSound != null) {
									m_CycleBoltSoundState = GameShell.GetTheGame().SoundManager.PlayEffect(m_CycleBoltManualSound, breechPos, DecibelsBoltCycleManual, false);
								}
								break;
						}
						break;
					}
				case EChamberState.ChamberMagReloading:
					LoadNewMagazine();
					break;
			}
		}

		/// <summary>
		/// Runs on every Update. A missing sound handle counts as finished, so reloads without
		/// sound complete on the next call.
		/// </summary>
		protected void UpdateChamberState() {
			if (m_LoadedState == EChamberState.ChamberReloading) {
				if (m_CycleBoltSoundState == null || m_CycleBoltSoundState.State == Microsoft.Xna.Framework.Audio.SoundState.Stopped) {
					m_CycleBoltSoundState = null;
					m_LoadedState = EChamberState.ChamberLoaded;
				}
			}
			if (m_LoadedState == EChamberState.ChamberMagReloading) {
				if (m_MagReloadSoundState == null || m_MagReloadSoundState.State == Microsoft.Xna.Framework.Audio.SoundState.Stopped) {
					m_MagReloadSoundState = null;
					// Refills the magazine to full capacity, discarding any rounds still counted.
					m_MagazineRoundsLoaded = m_Properties.MagazineCapacity;
					// Set to empty first because ChamberNewRound returns early while a magazine
					// reload is pending. For example, capacity 20 gives 19 in the magazine and a
					// bolt cycle in progress.
					m_LoadedState = EChamberState.ChamberEmpty;
					ChamberNewRound(false);
				}
			}
		}

		/// <summary>
		/// Does nothing for capacity 0. Otherwise it replaces the current chamber state, including
		/// an in-progress bolt cycle, with a magazine reload.
		/// </summary>
		public void LoadNewMagazine() {
			if (m_Properties.MagazineCapacity > 0) {
				m_LoadedState = EChamberState.ChamberMagReloading;
				if (m_MagReloadSound != null) {
					m_MagReloadSoundState = GameShell.GetTheGame().SoundManager.PlayEffect(m_MagReloadSound, m_Position, DecibelsMagReload, false);
				}
			}
		}

		/// <summary>
		/// X is in [-0.5, 0.5) and Y is in [0, 0.5), so recoil never pushes the aim down. After
		/// normalizing, the length is 0.5 to 1.0 times RecoilMaxRadians.
		/// </summary>
		protected void ApplyRecoil() {
			// generate random recoil direction and strength
			Vector2 recoilMove = new Vector2((float)(randGen.NextDouble() - 0.5), (float)(randGen.NextDouble() * 0.5));
			recoilMove.Normalize();
			recoilMove *= (float)(randGen.NextDouble() * 0.5 + 0.5) * m_Properties.RecoilMaxRadians;
			
			AdjustAim(recoilMove.X, recoilMove.Y);
		}

		/// <summary>
		/// Clamps each axis to half of m_MaxAimFOV, so recoil and input can never push the aim past
		/// the field of view.
		/// </summary>
		public void AdjustAim(float deltaX, float deltaY) {
			m_Aim.X += deltaX;
			m_Aim.Y += deltaY;
			m_Aim.X = MathHelper.Clamp(m_Aim.X, -m_MaxAimFOV.X / 2f, m_MaxAimFOV.X / 2f);
			m_Aim.Y = MathHelper.Clamp(m_Aim.Y, -m_MaxAimFOV.Y / 2f, m_MaxAimFOV.Y / 2f);
		}
		public void ResetAim() {
			m_Aim = Vector2.Zero;
		}
		/// <summary>
		/// Direction of the sight line only. The bore offset is added separately when firing.
		/// </summary>
		public Vector3 GetSightAimVector() {
			return m_LocalRotation.Forward;
		}
		/// <summary>
		/// Offset of the sight above the bore, rotated with the current aim.
		/// </summary>
		public Vector3 GetSightAimPosition() {
			return m_LocalRotation.Up * m_Properties.SightBoreHeight;
		}

		/// <summary>
		/// Adjusts only the offset used for future shots. The drop table built in the constructor
		/// is not regenerated.
		/// </summary>
		public void ChangeBoreAimOffsetAngle(float xRadians, float yRadians) {
			m_AimToBoreDelta.X += xRadians;
			m_AimToBoreDelta.Y += yRadians;
		}

		public void PlayScopeClickSound() {
			GameShell.GetTheGame().SoundManager.PlayEffect(m_ScopeAdjustClickSound, m_Position, DecibelsScopeClick, false);
		}
	}
}
