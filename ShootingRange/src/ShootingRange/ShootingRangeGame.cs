/*
 * Abstract base for a rifle-range game mode. Initialize builds the scene (ground quad, backstop,
 * skybox, sun light, rifle, reticle, HUD and an optional target) and LoadContent adds the ground
 * effect, grass texture and looping wind sound. Each Update reads rifle and pad input, adjusts
 * aim, zero, zoom and firing, then sets the view mode and slows m_GameSpeed while a fired
 * projectile flies. Draw rebuilds the projections from the viewport, builds the view matrix for
 * the current view mode and hands both to the SceneManager. Subclasses hook in through OnAim,
 * OnFire, the Allow* gates, SaveHighScore and SetNewTarget, which also resizes the backstop and
 * ground.
 */
using System;
using BulletEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ShootingRange
{
	public abstract class ShootingRangeGame : GameObjectBase
	{
		/// <summary>
		/// Y of the ground quad; Update also uses it so a projectile at or below this height never
		/// starts the bullet cam.
		/// </summary>
		const float groundPlaneHeight = -1.5f;

		/// <summary>
		/// Vertical field of view in radians; recomputed by CalcFOV on every input update and read
		/// by Draw to build the projections.
		/// </summary>
		float m_FOV;
		Matrix m_ViewMatrix = Matrix.Identity;
		/// <summary>
		/// Near and far projections for the two depth-split render passes; Initialize fills them
		/// but Draw overwrites both each frame from the real viewport aspect.
		/// </summary>
		Matrix m_ProjMatrixNear = Matrix.Identity, m_ProjMatrixFar = Matrix.Identity;

		protected EViewMode m_ViewMode;

		protected Reticle m_Reticle;

		/// <summary>
		/// Time scale exposed through GameSpeed; Update resets it to 1 each frame and lowers it
		/// only while the bullet cam is active.
		/// </summary>
		protected double m_GameSpeed = 1.0f;
		protected bool m_EnableBulletCam = true;
		protected bool m_EnableBulletCamSuperSloMo = true;

		protected GameHUD m_HUD;
		public bool IsPaused = false;
		protected string m_BriefingText = "";

		public enum EGameType : int
		{
			FreePlay = 0,
			TimeAttack,
			ZeroRifle,
			RifleGolf,
			ZombieHorde,
		};

		public enum EGameDifficulty : int
		{
			Beginner = 0,
			Easy,
			Medium,
			Hard,
		};
		public enum EViewMode : int
		{
			Free = 0,
			Rifle,
			TargetCloseUp,
			BulletCam,
			Invalid,
		};

		protected SceneManager m_SceneManager;
		StaticModel m_BackstopModel;
		SceneSkybox m_Skybox;
		MeshCustomVertex<VertexPositionNormalTexture> m_GroundPlaneMesh;

		SoundEffect m_WindSound;
		SoundManager.SoundEffectPlayState m_WindSoundState;

		/// <summary>
		/// Ground quad drawn as a triangle strip: vertices 0 and 1 form the near edge at Z 0 and
		/// vertices 2 and 3 the far edge; AdjustEnvironment edits this array in place.
		/// </summary>
		VertexPositionNormalTexture[] groundPlaneQuadPoints = 
		{
			new VertexPositionNormalTexture(new Vector3(100f, groundPlaneHeight, 0f),		Vector3.Up, new Vector2(50.0f, 0.0f)),
			new VertexPositionNormalTexture(new Vector3(-100f, groundPlaneHeight, 0f),		Vector3.Up, new Vector2(-50.0f, 0.0f)),
			new VertexPositionNormalTexture(new Vector3(100f, groundPlaneHeight, -1000f),	Vector3.Up, new Vector2(50.0f, -100.0f)),
			new VertexPositionNormalTexture(new Vector3(-100f, groundPlaneHeight, -1000f),	Vector3.Up, new Vector2(-50.0f, -100.0f)),
		};


		/// <summary>
		/// Static because the static ground setup callback has no instance to read from; assigned
		/// in LoadContent.
		/// </summary>
		protected static Texture2D s_GrassTexture;
		/// <summary>
		/// Wrap addressing lets the ground UVs run far past 0..1 so the grass tiles across the
		/// whole field.
		/// </summary>
		private static SamplerState groundPlaneSampler = new SamplerState()
		{
			AddressU = TextureAddressMode.Wrap,
			AddressV = TextureAddressMode.Wrap,
			Filter = TextureFilter.Anisotropic,
			MaxAnisotropy = 16
		};

		protected Random m_RandGen = new Random();

		Texture2D m_ScopeTex;

        protected PlayerIndex m_ActivePlayerIndex;
		protected RifleInput m_RifleInput;

		protected bool m_SkipBulletCam = false;
		protected bool m_GameOver = false;

		public readonly EGameType GameType;
		public readonly EGameDifficulty GameDifficulty;
		public readonly Rifle.RifleProperties ChosenRifle;

		protected Rifle m_Rifle;
		protected Target m_Target;
		protected TargetRange m_TargetRange;
		/// <summary>
		/// Target distance in world units along -Z; a value above zero makes Initialize place a
		/// target, and CalcFOV uses it to cap free-view zoom.
		/// </summary>
		protected int m_TargetDist;
		protected Target.EStyle m_TargetStyle;
		protected Vector3 m_WindVelocity;
		protected int m_Altitude;
		/// <summary>
		/// Current windage (X) and elevation (Y) zero offset in radians, kept within ±0.035 by
		/// ApplyZeroAdjustments and shown in mils on the HUD.
		/// </summary>
		protected Vector2 m_AdjustmentVector;
		protected TimeSpan m_TimeSpentPlaying;

		public Matrix ViewMatrix { get { return m_ViewMatrix; } }
		public Matrix ProjectionMatrixNear { get { return m_ProjMatrixNear; } }
		public Matrix ProjectionMatrixFar { get { return m_ProjMatrixFar; } }
		public TargetRange TargetRange { get { return m_TargetRange; } }
		public double GameSpeed { get { return m_GameSpeed; } }
		public EViewMode ViewMode { get { return m_ViewMode; } }
		public Vector3 WindVelocity { get { return m_WindVelocity; } }
		public SceneSkybox Skybox { get { return m_Skybox; } }
		public string BriefingText { get { return m_BriefingText; } }
		public bool GameOver { get { return m_GameOver; } }

		/// <summary>
		/// Only stores the chosen settings and creates the scene manager; wind stays zero here and
		/// is chosen by difficulty in Initialize.
		/// </summary>
		public ShootingRangeGame(PlayerIndex launchPlayer,
			EGameType gameType, EGameDifficulty gameDifficulty,
			Rifle.RifleProperties chosenRifle,
			int targetDist, Target.EStyle targetStyle, int altitudeMeters)
			: base(GameShell.GetTheGame())
		{
			m_ActivePlayerIndex = launchPlayer;
			this.GameType = gameType;
			this.GameDifficulty = gameDifficulty;
			this.ChosenRifle = chosenRifle;
			m_TargetDist = targetDist;
			m_TargetStyle = targetStyle;
			m_WindVelocity = Vector3.Zero;
			m_Altitude = altitudeMeters;

			m_SceneManager = new SceneManager(Game);
			m_TimeSpentPlaying = TimeSpan.Zero;
		}

		/// <summary>
		/// The shell's active game and its sound effects are cleared only when this instance is the
		/// active one, so removing an inactive game leaves the running game's audio alone.
		/// </summary>
		public override void RemoveFromGame()
		{
			GameShell ourGame = GameShell.GetTheGame();
			if (ourGame.ActiveGame == this)
			{
				ourGame.SetActiveGame(null);
				ourGame.SoundManager.ClearAllEffects();
			}
			base.RemoveFromGame();
		}

		/// <summary>
		/// Uniform float in [min, max); for example min 3, max 5 and NextDouble 0.5 give 4.
		/// </summary>
		private float RandRange(float min, float max, Random randGen)
		{
			return (float)(randGen.NextDouble() * (max - min) + min);
		}

		/// <summary>
		/// Next() is never negative, so x is 0 or 1 and the result is -1 or +1.
		/// </summary>
		private int RandPosNeg(Random randGen)
		{
			int x = randGen.Next() % 2;
			return (x * 2) - 1;
		}

		public override void Initialize()
		{
			m_FOV = (float)(Math.PI * 0.25f);//45 deg

			// Fixed 16:9 here only as a starting value; Draw replaces it with the viewport's real
			// aspect.
			float aspectRatio = 16.0f / 9.0f;
			m_ProjMatrixNear = Matrix.CreatePerspectiveFieldOfView(m_FOV, aspectRatio, 1f, 10000f);
			m_ProjMatrixFar = Matrix.CreatePerspectiveFieldOfView(m_FOV, aspectRatio, 100f, 10000f);

			// Wind has to be chosen before the Rifle is built below, because the rifle receives it
			// in its constructor. It is a pure X crosswind: Medium picks a random side and a speed
			// of 3 to 5, Hard a speed of 10 to 15, and the lower levels get none.
			switch (GameDifficulty)
			{
				case EGameDifficulty.Beginner:
				case EGameDifficulty.Easy:
					this.m_WindVelocity = Vector3.Zero;
					break;
				case EGameDifficulty.Medium:
					this.m_WindVelocity = new Vector3(RandPosNeg(m_RandGen), 0.0f, 0.0f) * RandRange(3.0f, 5.0f, m_RandGen);
					break;
				case EGameDifficulty.Hard:
					this.m_WindVelocity = new Vector3(RandPosNeg(m_RandGen), 0.0f, 0.0f) * RandRange(10.0f, 15.0f, m_RandGen);
					break;
			}

			AddComponent(((GameShell)Game).SoundManager);

			// The setup and override callbacks are static; the mesh's Effect is assigned later in
			// LoadContent.
			m_GroundPlaneMesh = new MeshCustomVertex<VertexPositionNormalTexture>(m_SceneManager, SetupGroundPlaneEffect, OverrideGroundPlaneEffect, 0);
			m_GroundPlaneMesh.VertexData = groundPlaneQuadPoints;
			m_GroundPlaneMesh.PrimitiveType = PrimitiveType.TriangleStrip;
			AddComponent(m_GroundPlaneMesh);

			// Starts at the far edge of the default ground quad; SetNewTarget with adjustBackstop
			// moves it to just behind the target.
			m_BackstopModel = new StaticModel(m_SceneManager, "Model/Backstop", 0);
			m_BackstopModel.Position = new Vector3(0.0f, groundPlaneHeight, -1000.0f);
			m_BackstopModel.LocalScale = new Vector3(10.0f);
			AddComponent(m_BackstopModel);

			string skyTexName = "Texture/Nalovardo";
			m_Skybox = new SceneSkybox(m_SceneManager, skyTexName, -(float)(Math.PI * 0.25f));
			AddComponent(m_Skybox);

			m_RifleInput = new RifleInput(Game, m_ActivePlayerIndex);

			m_Rifle = new Rifle(m_SceneManager, ChosenRifle, m_Altitude, m_WindVelocity);
			AddComponent(m_Rifle);

			m_Reticle = new Reticle(m_Rifle.Properties.ReticleStyle);
			// Aim deflection is limited on both axes to the reticle's widest field of view.
			m_Rifle.MaxAimFOVRadians = new Vector2(m_Reticle.MaxFOV, m_Reticle.MaxFOV);
			AddComponent(m_Reticle);

			m_HUD = new GameHUD(Game);
			m_HUD.SetGameDrawCallback(DrawGameHUD);

			m_HUD.SetRifle(m_Rifle);
			m_HUD.SetRifleInput(m_RifleInput);
			AddComponent(m_HUD);

			// Created after the HUD and before any target, because SetNewTarget registers the
			// target here and also calls into m_HUD.
			m_TargetRange = new TargetRange();

			// With a distance of zero or less no target is made; a subclass can supply one later
			// through SetNewTarget.
			if (m_TargetDist > 0)
			{
				Target target = new Target(m_SceneManager, new Vector3(0.0f, 0.0f, -(float)m_TargetDist), m_TargetStyle);
				SetNewTarget(target, true, true);
			}

			Vector3 lightDir = Vector3.Normalize(new Vector3(-2.0f, -5.0f, -10.0f));
			SceneLightShadow sunLight = new SceneLightShadow(m_SceneManager, lightDir, Color.White);
			AddComponent(sunLight);

			GameShell.GetTheGame().SoundManager.ListenerPosition =  new Vector3(0.0f, 0.0f, 0.5f);

			// Base initialization runs after all components are added, and the rifle input is
			// initialized last.
			base.Initialize();
			m_RifleInput.Initialize();
		}

		protected override void LoadContent(GraphicsDevice GraphicsDevice)
		{
			GameShell gameShell = GameShell.GetTheGame();

			base.LoadContent(GraphicsDevice);

			m_ScopeTex = Game.Content.Load<Texture2D>("Texture/HUD_Scope");

			m_GroundPlaneMesh.Effect = new BasicEffect(GraphicsDevice);

			m_WindSound = Game.Content.Load<SoundEffect>("Sound/Wind_Loop");
			// The returned play state is kept so Update can raise the wind loop's level with wind
			// speed.
			m_WindSoundState = gameShell.SoundManager.PlayEffectAmbient(m_WindSound,
				0, true);

			s_GrassTexture = Game.Content.Load<Texture2D>("Texture/Grass");
		}
		/// <summary>
		/// Sets up the grass-textured BasicEffect for one pass: pass 0 uses the near projection and
		/// every other pass the far one, and the depth viewport is switched to match. It always
		/// returns true.
		/// </summary>
		private static bool SetupGroundPlaneEffect(Effect effect, SceneObject.RenderSettings settings,
			SceneObject.ETechnique technique, int passNum)
		{
			BasicEffect bEffect = (BasicEffect)effect;

			SceneManager.SetNearFarViewport(settings.GraphicsDevice, passNum == 1);

			bEffect.TextureEnabled = true;
			bEffect.Texture = s_GrassTexture;
			bEffect.PreferPerPixelLighting = true;
			bEffect.World = Matrix.Identity;
			bEffect.Projection = (passNum == 0)
				? settings.ProjectionMatrixNear : settings.ProjectionMatrixFar;
			bEffect.View = settings.ViewMatrix;
			bEffect.DiffuseColor = new Vector3(1f, 1f, 1f);

			return true;
		}
		/// <summary>
		/// Opaque, depth-tested drawing with culling off so the flat quad shows whatever its
		/// winding; the wrap sampler goes in slot 0 for the grass texture.
		/// </summary>
		private static void OverrideGroundPlaneEffect(Effect effect, EffectPass effectPass, SceneObject.RenderSettings settings)
		{
			settings.GraphicsDevice.BlendState = BlendState.Opaque;
			settings.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			settings.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
			settings.GraphicsDevice.SamplerStates[0] = groundPlaneSampler;
		}

		float RifleFOV
		{
			get
			{
				return m_Reticle.MaxFOV; 
			}
		}

		/// <summary>
		/// While paused, sound is paused, the rifle input snapshot is saved and the method returns
		/// before UpdateInput and base.Update, so no component advances.
		/// </summary>
		public override void Update(DualGameTime gameTime)
		{
			GameShell.GetTheGame().SoundManager.SetPauseState(IsPaused);
			if (IsPaused)
			{
				m_RifleInput.ForceSaveCurrentState();
				return;
			}

			UpdateInput(gameTime);

			// Wind level is 60 plus 2 per unit of speed, with speed capped at 20; wind 12 gives
			// 84, and the range is 60 to 100.
			float windSpeed =  m_WindVelocity.Length();
			windSpeed = MathHelper.Clamp(windSpeed, 0, 20);
			m_WindSoundState.dBPressureLevel = 60 + 2 * windSpeed;

			m_TimeSpentPlaying += gameTime.ElapsedGameTime;

			// Speed and bullet cam are reset every frame and set again below only while a
			// projectile is still flying, so the view falls back to Rifle as soon as the shot
			// ends.
			m_GameSpeed = 1;
			if (m_ViewMode == EViewMode.BulletCam)
			{
                    m_ViewMode = EViewMode.Rifle;
            }
            if(m_Rifle != null && m_Rifle.FiredProjectile != null
				&& m_Rifle.FiredProjectile.Enabled)
			{
				// Projectiles move toward -Z. oldPos is the projectile's Z plus its length, and
				// newPos predicts that point one real (unscaled) frame ahead from its Z velocity.
				float oldPos = m_Rifle.FiredProjectile.Position.Z +
					m_Rifle.FiredProjectile.Properties.Length;
				float newPos = oldPos + (float)(m_Rifle.FiredProjectile.Velocity.Z * gameTime.ElapsedGameTime.TotalSeconds);
				// Bullet cam needs the projectile to be short of the target (or no target at all)
				// and above the ground.
				if (m_Target == null || oldPos > m_Target.Position.Z)
					if (m_Rifle.FiredProjectile.Position.Y > groundPlaneHeight)
					{
						if (m_EnableBulletCam)
						{
							m_ViewMode = EViewMode.BulletCam;
							if (m_SkipBulletCam)
								m_GameSpeed = 1.0;
							else
							{
								m_GameSpeed = 0.1;
								if (m_Target != null)
								{
									// Z distance still left to the target after the predicted
									// step; it goes negative once the bullet would pass the
									// target.
									double bulletTargetDist = newPos - m_Target.Position.Z;
									// In line means within ±0.5 of the X=0, Y=0 line on which
									// Initialize places the target.
									bool bInLineWithTarget =
										(m_Rifle.FiredProjectile.Position.Y > -0.5f && m_Rifle.FiredProjectile.Position.Y < 0.5f) &&
										(m_Rifle.FiredProjectile.Position.X > -0.5f && m_Rifle.FiredProjectile.Position.X < 0.5f);


									// Slow-down tiers for an in-line shot: below 0.05 left gives
									// 0.00002, below 0.25 gives 0.0001 and below 2 gives 0.001.
									// Otherwise speed is the fraction of the rifle-to-target gap
									// still left, with a floor of 0.001; rifle Z 0, target -500
									// and newPos -250 give 250/500 = 0.5.
									if (m_EnableBulletCamSuperSloMo && bInLineWithTarget && bulletTargetDist < 0.25f)
									{
										//When bullet would hit target next frame, super
										//slow down extra to show impact effect, stopped in the air.
										m_GameSpeed = bulletTargetDist < 0.05f ? 0.00002 : 0.0001;
									}
									else if (m_EnableBulletCamSuperSloMo && bInLineWithTarget && bulletTargetDist < 2.0)
										m_GameSpeed = 0.001;
									else
										m_GameSpeed = Math.Max(0.001, bulletTargetDist / (m_Rifle.Position.Z - m_Target.Position.Z));
								}
								// Bullets under 1000 units/s are slowed less: at 800 the factor is
								// 1 + 500/800 = 1.625. The product is capped at real time, then
								// raised if needed so the bullet still moves at least 0.01 units
								// per second.
								float speed = m_Rifle.FiredProjectile.Velocity.Length();
								float multiplierSpeed = 1.0f;
								if (speed < 1000.0f)
									multiplierSpeed = 1.0f + 500.0f / speed;
								//Time slowing shouldn't be faster than current game time.
								m_GameSpeed = Math.Min(1.0, m_GameSpeed * multiplierSpeed);
								float bulletSpeed = (float)(m_GameSpeed * speed);
								if (bulletSpeed < 0.01f)
									m_GameSpeed *= 0.01f / bulletSpeed;
							}
						}
					}
			}

			// Reticle and HUD grip-stick colour show grip: khaki inside the sweet spot while the
			// stick moves faster than 0.10, green inside it when steady, and red outside it.
			// Beginner always gets black.
			if (m_ViewMode == EViewMode.Rifle && m_RifleInput != null)
			{
				float triggerPos;
				float triggerVel, triggerAcc;
				bool stickPressed;
				Vector2 gripStickValue,
						gripStickVelocity;
				m_RifleInput.GetLatestData(out triggerPos, out triggerVel, out triggerAcc,
					out stickPressed, out gripStickValue, out gripStickVelocity);

				Color reticleColor = Color.DarkRed;
				if (gripStickValue.Length() >= RifleInput.GripStickSweetSpotMin && gripStickValue.Length() <= RifleInput.GripStickSweetSpotMax)
				{
					if (gripStickVelocity.Length() > 0.10f)
						reticleColor = Color.Khaki;
					else
						reticleColor = Color.Green;
				}
				else
					reticleColor = Color.Red;

				if (GameDifficulty == EGameDifficulty.Beginner)
					reticleColor = Color.Black;

				if (m_Reticle != null)
				{
					m_Reticle.SetColor(reticleColor);
					m_Reticle.Enabled = true;
				}
				if (m_HUD != null)
				{
					m_HUD.SetGripStickColor(reticleColor);
				}
			}
			else if (m_Reticle != null)
				m_Reticle.Enabled = false;

			// Components update last, after view mode and game speed for this frame are final.
			base.Update(gameTime);
		}

		public override void Draw(DualGameTime gameTime, GraphicsDevice GraphicsDevice)
		{
			float aspectRatio = GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height;
			// Projections are rebuilt every frame from the live viewport and current FOV, with a
			// near plane of 0.1.
			SceneManager.CreateProjectionMatrices(m_FOV, aspectRatio, 0.1f, 10000f, out m_ProjMatrixNear, out m_ProjMatrixFar);

			Vector3 cameraPos;

			UpdateViewMatrix(out cameraPos);

			Viewport drawViewport = new Viewport()
			{
				X = 0,
				Y = 0,
				Width = GraphicsDevice.PresentationParameters.BackBufferWidth,
				Height = GraphicsDevice.PresentationParameters.BackBufferHeight,
				MinDepth = 0.0f,
				MaxDepth = 1.0f
			};

				m_SceneManager.DrawScene(this.ViewMatrix, this.ProjectionMatrixNear, this.ProjectionMatrixFar,
					cameraPos, drawViewport, GraphicsDevice, true);

			base.Draw(gameTime, GraphicsDevice);
		}

		/// <summary>
		/// Calculates the field of view for the current view mode.
		/// </summary>
		/// <param name="zoom">Zoom factor, 1 being none.</param>
		///<returns>Vertical FOV</returns>
		protected float CalcFOV(float zoom)
		{
			// For Free view, zoom is capped at max(100, m_TargetDist): target 500 with zoom 1000
			// gives 1/500 = 0.002, and zoom 1 gives 1.0. Bullet cam is fixed at 0.05, Rifle
			// switches between the reticle's min and max, and TargetCloseUp gives 1.2/clamp(zoom,
			// 10, 40), so 0.03 to 0.12. Invalid keeps 1.0.
			float FOV = 1.0f;
			if (m_ViewMode == EViewMode.Free)
			{
				FOV = 1.0f / (float)Math.Min(Math.Max(100, m_TargetDist), zoom);
			}
			else if (m_ViewMode == EViewMode.BulletCam)
			{
				FOV = 50.0f / 1000.0f;
			}
			else if (m_ViewMode == EViewMode.Rifle)
			{
				if (zoom > 1.0f)
					FOV = m_Reticle.MinFOV;
				else
					FOV = m_Reticle.MaxFOV;
			}
			else if (m_ViewMode == EViewMode.TargetCloseUp)
			{
				FOV = 1.2f / MathHelper.Clamp(zoom, 10.0f, 40.0f);
			}

			return FOV;
		}

		protected void UpdateInput(DualGameTime gameTime)
		{

			m_RifleInput.Update(gameTime);
			KeyboardState kbState = Keyboard.GetState();
			GamePadState padState = GamePad.GetState(m_ActivePlayerIndex);
			bool bRightHanded = m_RifleInput.Handedness == RifleInput.EHandedness.RightHanded;

			if (m_RifleInput == null)
				return;

			// Handedness, vibration and Y inversion are copied from the player's settings every
			// frame, so menu changes apply at once.
			GamePlayerData playerData = Game.GetPlayerData(m_ActivePlayerIndex);
			if (playerData != null)
			{
				m_RifleInput.Handedness = playerData.GlobalSettings.LeftHanded ? RifleInput.EHandedness.LeftHanded : RifleInput.EHandedness.RightHanded;
				m_RifleInput.EnableVibration = playerData.GlobalSettings.EnableVibration;
				m_RifleInput.InvertY = playerData.GlobalSettings.InvertYAxis;
			}

			// After game over, Back leaves to the menu and stops all further input handling;
			// during play it re-centres aim and clears the zero when allowed.
			if ((m_RifleInput.ButtonPresses & Buttons.Back) == Buttons.Back)
			{
				if (m_GameOver)
				{
					GameShell.GetTheGame().ReturnToMenu(m_ActivePlayerIndex);
					return;
				}
				else
				{
					m_Rifle.ResetAim();
					if (AllowZeroAdjustment())
					{
						ResetZeroAdjustments();
					}
				}
			}

			if ((m_RifleInput.ButtonPresses & Buttons.A) == Buttons.A)
				m_Rifle.ChamberNewRound(true);


			// The aim toggle is the shoulder button on the off hand and only switches between
			// Rifle and Free; OnAim fires only when entering Rifle.
			Buttons aimButton = bRightHanded ? Buttons.LeftShoulder : Buttons.RightShoulder;
			if (aimButton == (m_RifleInput.ButtonPresses & aimButton))
			{
				if (m_ViewMode == EViewMode.Rifle)
				{
					m_ViewMode = EViewMode.Free;
				}
				else if (m_ViewMode == EViewMode.Free)
				{
					m_ViewMode = EViewMode.Rifle;
					OnAim();
				}
			}

			// X latches the skip request until the next frame spent in Rifle view clears it.
			m_SkipBulletCam = m_SkipBulletCam || ((m_RifleInput.ButtonPresses & Buttons.X) == Buttons.X);

			// Drop table and range estimator react to Y and B held on the raw pad state, unlike
			// the edge-triggered ButtonPresses used elsewhere.
			bool bShowDropTable = AllowDropTable() && padState.Buttons.Y == ButtonState.Pressed;
			bool bShowRangeEstimator = AllowDropTable() && padState.Buttons.B == ButtonState.Pressed;
			// The HUD keeps the estimator size in radians; it is edited here in mils, defaulting
			// to 1 without a HUD.
			float rangeEstimatorReticleSizeMils = (m_HUD != null) ? m_HUD.RangeEstimatorReticleSizeRadians * 1000 : 1.0f;
			if (bShowRangeEstimator)
			{
				// Steps are 0.05 mil below 2 mils and 0.1 above, clamped to 0.1..10. While B is
				// held the D-pad sizes the estimator instead of changing the zero.
				float change = rangeEstimatorReticleSizeMils < 2.0f ? 0.05f : 0.1f;
				if ((m_RifleInput.ButtonPresses & Buttons.DPadUp) == Buttons.DPadUp)
					rangeEstimatorReticleSizeMils += change;
				if ((m_RifleInput.ButtonPresses & Buttons.DPadDown) == Buttons.DPadDown)
					rangeEstimatorReticleSizeMils -= change;
				rangeEstimatorReticleSizeMils = MathHelper.Clamp(rangeEstimatorReticleSizeMils, 0.1f, 10.0f);
			}
			else if (AllowZeroAdjustment())
			{
				// Each D-pad press moves the zero by 0.0001 rad, which is 0.1 mil.
				Vector2 adjustmentDelta = Vector2.Zero;
				if ((m_RifleInput.ButtonPresses & Buttons.DPadUp) == Buttons.DPadUp)
					adjustmentDelta.Y += 0.0001f;
				if ((m_RifleInput.ButtonPresses & Buttons.DPadDown) == Buttons.DPadDown)
					adjustmentDelta.Y -= 0.0001f;
				if ((m_RifleInput.ButtonPresses & Buttons.DPadLeft) == Buttons.DPadLeft)
					adjustmentDelta.X -= 0.0001f;
				if ((m_RifleInput.ButtonPresses & Buttons.DPadRight) == Buttons.DPadRight)
					adjustmentDelta.X += 0.0001f;

				ApplyZeroAdjustments(adjustmentDelta);
			}

			// Zoom from the off-hand trigger cubed, 1 + 999·t³: t 0 gives 1, t 0.5 about 125.9 and
			// t 1 gives 1000, so light pressure gives fine control.
			if (bRightHanded)
				m_FOV = CalcFOV(1.0f + 999.0f * (float)Math.Pow(padState.Triggers.Left, 3));
			else
				m_FOV = CalcFOV(1.0f + 999.0f * (float)Math.Pow(padState.Triggers.Right, 3));

			if (m_HUD != null)
			{
				m_HUD.SetFOV(m_FOV);
				m_HUD.SetWindVelocity(this.m_WindVelocity);
				m_HUD.ShowDropTable(bShowDropTable);
				m_HUD.ShowRangeEstimator(bShowRangeEstimator, rangeEstimatorReticleSizeMils / 1000.0f);
				m_HUD.SetMagazine(m_Rifle.Properties.MagazineCapacity, m_Rifle.MagazineCount, m_Rifle.IsLoaded);
			}

			m_Reticle.SetFOV(m_FOV);

			if (m_ViewMode == EViewMode.Rifle)
			{
				m_SkipBulletCam = false;

				//Reset trigger before moving reticle - the moving
				//reticle will move the trigger if we do it in the wrong order
				if (m_RifleInput.TriggerPosition < m_Rifle.TriggerResetPosition)
					m_Rifle.ResetTrigger();

				// Raw stick deflection is scaled by 0.001 into aim change.
				Vector2 movement = m_RifleInput.ReticleDeflection;
				m_Rifle.AdjustAim(movement.X * 0.001f, movement.Y * 0.001f);

				if (AllowFire())
				{
					// Fires once the trigger passes the sear point; the bullet's horizontal range
					// is the backstop distance plus 100. OnFire runs only when Fire reports a
					// shot.
					if (m_RifleInput.TriggerPosition >= m_Rifle.TriggerSearPosition)
					{
						float bulletDistHoriz = Math.Abs(m_BackstopModel.Position.Z) + 100;
						if (m_Rifle.Fire(gameTime, m_WindVelocity, bulletDistHoriz))
							OnFire(gameTime);
					}
				}
			}
		}

		protected void ApplyZeroAdjustments(Vector2 adjustmentDelta)
		{
			// 35 mils in radians; limit for each axis of the zero offset.
			const float MaxOffsetAngle = 35 * 0.001f;
			if (adjustmentDelta != Vector2.Zero)
			{
				Vector2 prevAdjustment = m_AdjustmentVector;

				// The old offset is removed before the new total is applied, so the rifle always
				// carries exactly m_AdjustmentVector.
				m_Rifle.ChangeBoreAimOffsetAngle(-m_AdjustmentVector.X, -m_AdjustmentVector.Y);
				m_AdjustmentVector += adjustmentDelta;
				m_AdjustmentVector.X = MathHelper.Clamp(m_AdjustmentVector.X, -MaxOffsetAngle, MaxOffsetAngle);
				m_AdjustmentVector.Y = MathHelper.Clamp(m_AdjustmentVector.Y, -MaxOffsetAngle, MaxOffsetAngle);
				m_Rifle.ChangeBoreAimOffsetAngle(m_AdjustmentVector.X, m_AdjustmentVector.Y);

				// A click plays only when clamping let the value change: at X 0.0349 a +0.0001
				// press clamps to 0.035 and clicks, but the next press leaves it there silently.
				if(m_AdjustmentVector != prevAdjustment)
					m_Rifle.PlayScopeClickSound();
			}
		}

		protected void ResetZeroAdjustments()
		{
			// Applying the negated vector brings both axes back to exactly zero, because the
			// stored offset is always within the clamp range.
			ApplyZeroAdjustments(m_AdjustmentVector * -1.0f);
		}



		/// <summary>
		/// Camera defaults to the origin looking down -Z, which Free view keeps. Rifle looks along
		/// the sight, and TargetCloseUp sits 10 units in front of the target on +Z. Bullet cam
		/// trails 1.5 units behind the projectile along its velocity and 0.02 above it, moving
		/// sideways as impact nears.
		/// </summary>
		protected void UpdateViewMatrix(out Vector3 CameraWorldPos)
		{
			Vector3 cameraPosition = Vector3.Zero;
			Vector3 cameraTarget = Vector3.Forward;
			switch (m_ViewMode)
			{
				case EViewMode.Rifle:
					if (m_Rifle != null)
					{
						cameraPosition = m_Rifle.GetSightAimPosition();
						cameraTarget = cameraPosition + m_Rifle.GetSightAimVector();
					}
					break;

				case EViewMode.TargetCloseUp:
					if (m_Target != null)
					{
						cameraPosition = m_Target.Position + Vector3.UnitZ * 10.0f;
						cameraTarget = m_Target.Position;
					}
					break;

				case EViewMode.BulletCam:
					if (m_Rifle.FiredProjectile != null)
					{
						float targetOffsetX = 0;
						if (m_Target != null)
						{
							bool bInLineWithTarget =
								(m_Rifle.FiredProjectile.Position.Y > -0.5f && m_Rifle.FiredProjectile.Position.Y < 0.5f) &&
								(m_Rifle.FiredProjectile.Position.X > -0.5f && m_Rifle.FiredProjectile.Position.X < 0.5f);
							float futurePosZ = m_Rifle.FiredProjectile.Position.Z + m_Rifle.FiredProjectile.Properties.Length;
							float bulletTargetDist = (float)Math.Abs(futurePosZ - m_Target.Position.Z);
							if (m_EnableBulletCamSuperSloMo)
								if (bInLineWithTarget && bulletTargetDist < (1.0) && !m_SkipBulletCam)
									targetOffsetX = 2.0f * (1 - bulletTargetDist);
						}

						Vector3 cameraVec = m_Rifle.FiredProjectile.Velocity;
						cameraVec.Normalize();
						cameraPosition = m_Rifle.FiredProjectile.Position - cameraVec * 1.5f + Vector3.Up * 0.02f + Vector3.Right * targetOffsetX;
						cameraTarget = m_Rifle.FiredProjectile.Position;
					}
					break;
			};
			m_ViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraTarget, Vector3.Up);
			CameraWorldPos = cameraPosition;
		}

		/// <summary>
		/// Opens and closes its own sprite batch. The game-over prompt sits 60 px above the bottom
		/// of the title-safe area: the Back icon ends 10 px left of centre and the text starts at
		/// centre.
		/// </summary>
		protected virtual void DrawGameHUD(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			if (AllowZeroAdjustment())
				DrawWindageElevationAdjustmentHUD(spriteBatch, graphicsDevice);

			if (m_GameOver)
			{
				Vector2 nextMenuButtonPos = new Vector2(graphicsDevice.Viewport.TitleSafeArea.Left + graphicsDevice.Viewport.TitleSafeArea.Width / 2,
					graphicsDevice.Viewport.TitleSafeArea.Bottom);
				nextMenuButtonPos.Y -= 60;

				GameShell.DrawButtonText(ButtonText.Buttons.Back,
					nextMenuButtonPos + new Vector2(-10, 0),
					GameShell.ETextJustify.RightBottom,
					Color.White, spriteBatch);
				GameShell.DrawJustifiedText("Return to menu",
					nextMenuButtonPos,
					GameShell.ETextJustify.LeftBottom,
					Color.White, spriteBatch);
			}
			spriteBatch.End();
		}

		private void DrawWindageElevationAdjustmentHUD(SpriteBatch spriteBatchBegun, GraphicsDevice device)
		{
			if (m_ViewMode == EViewMode.Free || m_ViewMode == EViewMode.Rifle)
			{
				// Offsets are shown in mils; 0.0012 reads "1.2 mil up", and zero reads as up or
				// right.
				string elevationString = string.Format("{0:F1} mil {1}", m_AdjustmentVector.Y * 1000.0f,
						m_AdjustmentVector.Y >= 0.0f ? "up" : "down");
				string windageString = string.Format("{0:F1} mil {1}", m_AdjustmentVector.X * 1000.0f,
						m_AdjustmentVector.X >= 0.0f ? "right" : "left");

				Vector2 locStart = new Vector2(device.Viewport.TitleSafeArea.Right, device.Viewport.TitleSafeArea.Bottom);
				// The scope image's top-left sits its own size plus 150 px left and plus 40 px up
				// from the bottom-right of the title-safe area. Elevation text is centred above it
				// and windage text is placed at its right edge.
				Vector2 scopeTexPos = locStart - new Vector2(m_ScopeTex.Width + 150.0f, m_ScopeTex.Height + 40.0f);
				Vector2 elevationTextPos = scopeTexPos + new Vector2(m_ScopeTex.Width / 2, -1.0f);
				Vector2 windageTextPos = scopeTexPos + new Vector2(m_ScopeTex.Width + 2.0f, m_ScopeTex.Height / 2); 
				spriteBatchBegun.Draw(m_ScopeTex, scopeTexPos, Color.White);

				GameShell.DrawJustifiedText(elevationString, elevationTextPos, GameShell.ETextJustify.CenterBottom, Color.White, spriteBatchBegun);
				GameShell.DrawJustifiedText(windageString, windageTextPos, GameShell.ETextJustify.LeftMid, Color.White, spriteBatchBegun);
			}
		}

		/// <summary>
		/// A null target just removes the current one. The old target is taken out of both the
		/// component list and the range and hidden. The HUD is given the new target only when
		/// bNotifyHUD is set, and null otherwise.
		/// </summary>
		protected void SetNewTarget(Target target, bool bNotifyHUD, bool adjustBackstop)
		{
			if (m_Target != null)
			{
				RemoveComponent(m_Target);
				m_TargetRange.RemoveTarget(m_Target);
				m_Target.Enabled = false;
				m_Target.Visible = false;
			}
			m_Target = target;
			if (m_Target != null)
			{
				m_Target.Enabled = true;
				m_Target.Visible = true;
				AddComponent(m_Target);
				m_TargetRange.AddTarget(m_Target);
				if (adjustBackstop)
					AdjustEnvironment(Math.Abs(m_Target.Position.Z) + 10.0f, 50.0f);
			}

			m_HUD.SetTarget(bNotifyHUD ? m_Target : null);
		}

		/// <summary>
		/// Moves the backstop to -backstopDistance at Y -2, scaled to fieldWidth/10, and stretches
		/// the ground quad to match. Ground UVs are recomputed as position/2 rotated 1 rad about Z,
		/// so grass repeats every 2 units at an angle; vertex (25, _, -510) starts as uv (12.5,
		/// -255) before rotation.
		/// </summary>
		protected void AdjustEnvironment(float backstopDistance, float fieldWidth)
		{
			if (m_BackstopModel != null)
			{
				m_BackstopModel.Position = new Vector3(0.0f, -2.0f, -backstopDistance);
				m_BackstopModel.LocalScale = new Vector3(fieldWidth / 10.0f);
			}
			groundPlaneQuadPoints[2].Position.Z = -backstopDistance;
			groundPlaneQuadPoints[3].Position.Z = -backstopDistance;
			groundPlaneQuadPoints[0].Position.X = fieldWidth / 2.0f;
			groundPlaneQuadPoints[2].Position.X = fieldWidth / 2.0f;
			groundPlaneQuadPoints[1].Position.X = -fieldWidth / 2.0f;
			groundPlaneQuadPoints[3].Position.X = -fieldWidth / 2.0f;
            Matrix rotMatrix = Matrix.CreateRotationZ(1.0f);
            for (int i = 0; i < groundPlaneQuadPoints.Length; i++)
            {
                Vector2 uv = new Vector2(groundPlaneQuadPoints[i].Position.X / 2.0f,
					groundPlaneQuadPoints[i].Position.Z / 2.0f);
                groundPlaneQuadPoints[i].TextureCoordinate = Vector2.Transform(
                    uv,
                    rotMatrix);
            }
            
            // Reassigned so the mesh receives the edited vertices.
            m_GroundPlaneMesh.VertexData = groundPlaneQuadPoints;
        }

        protected virtual void OnAim() {}
		/// <summary>
		/// Overrides must call the base method to keep the rifle input's fire notification.
		/// </summary>
		protected virtual void OnFire(DualGameTime gameTime)
		{
			m_RifleInput.OnRifleFired(gameTime);
		}
		/// <summary>
		/// Default gates allow zero adjustment, firing and the drop table; game modes override them
		/// to restrict play.
		/// </summary>
		protected virtual bool AllowZeroAdjustment() { return true; }
		protected virtual bool AllowFire() { return true; }
		protected virtual bool AllowDropTable() { return true; }

		protected abstract void SaveHighScore();
	}
}
