/*
 * Simulates a fired bullet and draws it in the scene. The constructor precomputes the whole flight
 * as a table of time-stamped points, stepping gravity, air drag and spin in fixed steps; the drag
 * uses speed-banded power laws and an altitude-based air density. Each Update then reads the
 * bullet's position, velocity and spin at the current flight time by interpolating between the two
 * table points around it. For a bullet that is not theoretical, Update also tests each sub-step
 * for a target hit. Rendering draws a small cube environment map around the bullet before the
 * normal draw, and GetDropTable samples the same precomputed table at fixed distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShootingRange
{
    public class Projectile : BulletEngine.SceneModelObject
    {
        /// <summary>
        /// Physical description of one load. The presets below store mass in grams, sizes in meters
        /// and velocity in m/s, because every value passes through the Units conversions.
        /// </summary>
        public struct ProjProperties
        {
            public string Name;
            public float Mass;
            public float Length;
            public float Diameter;
            public float MuzzleVelocityMps;
            public float MuzzleVelocityBarrelLength;
            public BallisticCoefficient[] G1BallisticCoefficients;
            public ProjProperties(string name, float mass, float length, float diameter, float mv, float barrel, BallisticCoefficient[] Coeffs)
            {
                Name = name;
                Mass = mass;
                Length = length;
                Diameter = diameter;
                MuzzleVelocityMps = mv;
                MuzzleVelocityBarrelLength = barrel;
                G1BallisticCoefficients = Coeffs;
            }
        }
        /// <summary>
        /// Presets are given in imperial units and converted once when the type is initialized.
        /// Every coefficient array starts at MinSpeed 0 and rises, so any positive speed matches at
        /// least one entry in GetDragDeceleration.
        /// </summary>
        public static ProjProperties Bullet_50BMG_AMAX = new ProjProperties("A-MAX .50 BMG", Units.ConvertGrainsToGrams(750.0f), Units.ConvertInToM(2.0f), Units.ConvertInToM(0.500f), Units.ConvertFpsToMps(2800.0f), Units.ConvertInToM(24.0f), new BallisticCoefficient[]{new BallisticCoefficient(0, 1.05f)});
        public static ProjProperties Bullet_50BMG_M2 = new ProjProperties("M2 .50 BMG", Units.ConvertGrainsToGrams(700.0f), Units.ConvertInToM(2.0f), Units.ConvertInToM(0.500f), Units.ConvertFpsToMps(2800.0f), Units.ConvertInToM(29.0f), new BallisticCoefficient[] { new BallisticCoefficient(0, 0.67f) });
        public static ProjProperties Bullet_338_Lapua_300_SMK = new ProjProperties(".338 Lapua", Units.ConvertGrainsToGrams(300.0f), Units.ConvertInToM(1.5f), Units.ConvertInToM(0.338f), Units.ConvertFpsToMps(2710.0f), Units.ConvertInToM(27.0f), new BallisticCoefficient[] { new BallisticCoefficient(0, 0.750f), new BallisticCoefficient(Units.ConvertFpsToMps(1800.0F), .760f), new BallisticCoefficient(Units.ConvertFpsToMps(2300.0F), .768f) });
        public static ProjProperties Bullet_M118_LR = new ProjProperties("M118LR", Units.ConvertGrainsToGrams(175.0f), Units.ConvertInToM(1.3f), Units.ConvertInToM(0.308f), Units.ConvertFpsToMps(2600.0f), Units.ConvertInToM(20.0f), new BallisticCoefficient[] { new BallisticCoefficient(0, 0.477f), new BallisticCoefficient(Units.ConvertFpsToMps(1800.0F), .487f), new BallisticCoefficient(Units.ConvertFpsToMps(2800.0F), .496f) });
        public static ProjProperties Bullet_308_175_SMK = new ProjProperties("SMK .308", Units.ConvertGrainsToGrams(175.0f), Units.ConvertInToM(1.3f), Units.ConvertInToM(0.308f), Units.ConvertFpsToMps(2600.0f), Units.ConvertInToM(24.0f), new BallisticCoefficient[] { new BallisticCoefficient(0, 0.485f), new BallisticCoefficient(Units.ConvertFpsToMps(1800.0F), .496f), new BallisticCoefficient(Units.ConvertFpsToMps(2800.0F), .505f) });
        public static ProjProperties Bullet_223_M193 = new ProjProperties("M193 5.56mm", Units.ConvertGrainsToGrams(55.0f), Units.ConvertInToM(1.0f), Units.ConvertInToM(0.224f), Units.ConvertFpsToMps(3200.0f), Units.ConvertInToM(16.0f), new BallisticCoefficient[] { new BallisticCoefficient(0, 0.227f), new BallisticCoefficient(Units.ConvertFpsToMps(1898.0F), .237f), new BallisticCoefficient(Units.ConvertFpsToMps(2345.0F), .246f), new BallisticCoefficient(Units.ConvertFpsToMps(2791.0F), .255f) });
        public static ProjProperties Bullet_22_36HP = new ProjProperties(".22LR HP", Units.ConvertGrainsToGrams(36.0f), Units.ConvertInToM(0.4f), Units.ConvertInToM(0.22f), Units.ConvertFpsToMps(1280.0f), Units.ConvertInToM(20.0f), new BallisticCoefficient[] { new BallisticCoefficient(0, 0.125f) });
        public static ProjProperties Bullet_22_60_SubSonic = new ProjProperties(".22LR SubSonic", Units.ConvertGrainsToGrams(60.0f), Units.ConvertInToM(0.6f), Units.ConvertInToM(0.22f), Units.ConvertFpsToMps(950.0f), Units.ConvertInToM(20.0f), new BallisticCoefficient[] { new BallisticCoefficient(0, 0.125f) });

        /// <summary>
        /// Time step in seconds, used both for the precomputed trajectory samples and for the
        /// longest sub-step Update takes per frame.
        /// </summary>
        private const double MaxTimeStep = 0.01;

        protected ProjProperties m_Properties;
        protected Vector3 m_LaunchPosition;
        protected Vector3 m_LaunchVelocity;
        /// <summary>
        /// Drag and the bullet's visual heading both use velocity relative to this wind; position
        /// integration uses the ground-frame velocity.
        /// </summary>
        protected Vector3 m_WindVelocity;
        protected float m_Altitude;
        /// <summary>
        /// Launch speed divided by the rifling twist distance. For example, 788 m/s with a 0.2 m
        /// twist gives 3940 rotations per second, held constant for the whole flight.
        /// </summary>
        protected double m_SpinRateRPS;

        /// <summary>
        /// Game time at firing; Update subtracts it from the current game time to get the flight
        /// time that is looked up in m_TrajectoryHistory.
        /// </summary>
        protected TimeSpan m_LaunchTime;

        protected Vector3 m_Velocity = new Vector3(0, 0, 0);
        protected double m_SpinRotations = 0;

        /// <summary>
        /// Trajectory samples in strictly increasing FlightTime order, which PreComputeTrajectory
        /// enforces by throwing. Index 0 is the launch point.
        /// </summary>
        TrajectoryPoint[] m_TrajectoryHistory;

        /// <summary>
        /// When set, the bullet skips target collision in Update and the random velocity nudge at
        /// the sound barrier in ComputeTrajectoryPoint.
        /// </summary>
        bool m_IsTheoreticalProjectile;
        bool m_DrawTrajectoryLine = false;

        /// <summary>
        /// Cube map that PreDraw3D renders around the bullet, then binds through
        /// m_EnvMapEffectParam for reflections.
        /// </summary>
        RenderTargetCube m_EnvMapRenderTarget;
        EffectParameter m_EnvMapEffectParam;

        public Vector3 Velocity
        {
            get
            {
                return m_Velocity;
            }
        }
        public ProjProperties Properties
        {
            get
            {
                return m_Properties;
            }
        }
        /// <summary>
        /// Stores the launch state, then builds the full trajectory at once, so Update and
        /// GetDropTable can rely on m_TrajectoryHistory from construction on.
        /// </summary>
        public Projectile(BulletEngine.SceneManager scene, Vector3 launchPosition, Vector3 launchVelocity, Vector3 windVelocity, float altitudeMeters, float riflingTwistDist, BulletEngine.DualGameTime launchTime, ProjProperties properties, float maxDistance, float maxDrop, bool isTheoreticalProjectile)
            : base(scene, 9)
        {
            m_CastShadow = true;

            m_LaunchPosition = launchPosition;
            m_LaunchVelocity = launchVelocity;
            m_WindVelocity = windVelocity;
            m_Altitude = altitudeMeters;
            m_LaunchTime = launchTime.TotalGameTime;
            m_Properties = properties;
            // riflingTwistDist must be non-zero. Only the launch speed matters here, not the
            // direction.
            m_SpinRateRPS = m_LaunchVelocity.Length() / riflingTwistDist;
            m_SpinRotations = 0;

            m_Position = m_LaunchPosition;
            m_Velocity = m_LaunchVelocity;

            m_LocalScale = new Vector3(m_Properties.Diameter, m_Properties.Diameter, m_Properties.Length / 3.0f); // hack for fudging the bullet to look cooler
            // Radius is the diagonal of diameter and length, enough to contain the model. For
            // 0.308 in by 1.3 in that is about 0.0339 m.
            m_BoundingSphere.Radius = new Vector2(m_Properties.Diameter, m_Properties.Length).Length();

            m_IsTheoreticalProjectile = isTheoreticalProjectile;

            // Flight is capped at 10 seconds and at least 100 m from launch, and it stops once the
            // bullet falls below the larger of 50 m or maxDrop. For example, maxDrop 30 gives a
            // floor of -50 m, while maxDrop 100 gives -100 m.
            PreComputeTrajectory(MaxTimeStep, 10.0f, MathHelper.Max(100.0f, maxDistance), -MathHelper.Max(50.0f, maxDrop));
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Only the first effect of the first mesh is set up. When it is a DrawModelEffect, a white
        /// diffuse texture fills in for a missing one, and the environment slot gets the skybox (or
        /// a white cube) until PreDraw3D renders the real cube map.
        /// </summary>
        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            m_Model = Game.Content.Load<Model>("Model/G1Bullet");

            base.LoadContent(GraphicsDevice);

            Effect effect = m_Model.Meshes[0].Effects[0];
            if (effect is BulletEngine.DrawModelEffect)
            {
                BulletEngine.DrawModelEffect dme = (BulletEngine.DrawModelEffect)effect;
                if (dme.DiffuseTexture == null)
                {
                    dme.DiffuseTexture = GameShell.GetTheGame().whiteTex;
                }
                m_EnvMapEffectParam = dme.Parameters["EnvMapTexture"];

                ShootingRangeGame theGame = GameShell.GetTheGame().ActiveGame;
                if (theGame != null && theGame.Skybox != null && theGame.Skybox.Texture != null)
                {
                    m_EnvMapEffectParam.SetValue(theGame.Skybox.Texture);
                }
                else
                {
                    m_EnvMapEffectParam.SetValue(GameShell.GetTheGame().whiteCubeTex);
                }
            }

            int size = 128;
            // 128 pixels per face with multisample count 4. PreserveContents keeps each face after
            // it is drawn while the other faces are rendered.
            m_EnvMapRenderTarget = new RenderTargetCube(GraphicsDevice, size, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 4, RenderTargetUsage.PreserveContents);
        }

        protected override void UnloadContent()
        {
            // The render target is disposed before the base unload, which releases the model's
            // content.
            m_EnvMapRenderTarget.Dispose();
            base.UnloadContent();
        }

        /// <summary>
        /// Moves across this frame in sub-steps of at most MaxTimeStep. At each sub-step the state
        /// is taken from the precomputed table instead of being integrated, so the result depends
        /// only on the flight time, not on the frame rate.
        /// </summary>
        public override void Update(BulletEngine.DualGameTime gameTime)
        {
            double elapsedTime = gameTime.TotalGameTime.TotalSeconds - m_LaunchTime.TotalSeconds;
            // Starting one frame back lets the sub-steps below add their deltas until elapsedTime
            // lands exactly on the current flight time at the last sub-step.
            elapsedTime -= gameTime.ElapsedGameTime.TotalSeconds; // back the update by one frame

            double updateTime = 0;
            while (updateTime < gameTime.ElapsedGameTime.TotalSeconds)
            {
                // A 17 ms frame becomes sub-steps of 10 ms and 7 ms.
                double deltaTime = Math.Min(MaxTimeStep, gameTime.ElapsedGameTime.TotalSeconds - updateTime);

                if (Enabled)
                {
                    // Tail of the bullet before this sub-step: its position moved back one bullet
                    // length against the direction of travel. It is the start of the segment used
                    // for collision.
                    Vector3 oldPosition = m_Position - Vector3.Normalize(m_Velocity) * m_Properties.Length;

                    elapsedTime += deltaTime;
                    // Sub-steps that fall before launch are clamped to flight time 0, so they show
                    // the launch point.
                    elapsedTime = Math.Max(0, elapsedTime);
                    int lastLowerIndex = -1;
                    // Linear scan for the first segment whose end time is later than elapsedTime.
                    // It is left at -1 when elapsedTime is at or past the last sample.
                    for (int i = 0; i < m_TrajectoryHistory.Length - 1; ++i)
                    {
                        if (m_TrajectoryHistory[i + 1].FlightTime > elapsedTime)
                        {
                            lastLowerIndex = i;
                            break;
                        }
                    }
                    if (lastLowerIndex >= 0)
                    {
                        double t0 = m_TrajectoryHistory[lastLowerIndex].FlightTime;
                        double t1 = m_TrajectoryHistory[lastLowerIndex + 1].FlightTime;
                        // Fraction of the way through the segment. For samples at 0.10 s and 0.11
                        // s with elapsedTime 0.104, alpha is 0.4, and position, velocity and spin
                        // blend 60/40.
                        float alpha = (float)((elapsedTime - t0) / (t1 - t0));
                        m_Position = m_TrajectoryHistory[lastLowerIndex].Position * (1- alpha) + m_TrajectoryHistory[lastLowerIndex + 1].Position * alpha;
                        m_Velocity = m_TrajectoryHistory[lastLowerIndex].Velocity * (1 - alpha) + m_TrajectoryHistory[lastLowerIndex + 1].Velocity * alpha;
                        m_SpinRotations = m_TrajectoryHistory[lastLowerIndex].SpinRotations * (1 - alpha) + m_TrajectoryHistory[lastLowerIndex + 1].SpinRotations * alpha;
                    }
                    else
                    {
                        // Past the end of the table, the bullet rests at the final sample; the
                        // check further down then disables it.
                        int index = m_TrajectoryHistory.Length - 1;
                        m_Position = m_TrajectoryHistory[index].Position;
                        m_Velocity = m_TrajectoryHistory[index].Velocity;
                        m_SpinRotations = m_TrajectoryHistory[index].SpinRotations;
                    }

                    // Air-relative velocity, so the bullet points into the airflow rather than
                    // along its ground track.
                    Vector3 lookVector = m_Velocity - m_WindVelocity;
                    // Keeps only the fractional turn. For example, 12.25 rotations gives 0.25,
                    // which becomes a -π/2 roll about the bullet's axis.
                    double spinRotation = m_SpinRotations - Math.Floor(m_SpinRotations);

                    // Inverting a view matrix that looks along lookVector gives a world rotation
                    // that points the model's -Z axis along the flight direction. The spin roll is
                    // applied in model space first.
                    m_LocalRotation = Matrix.CreateRotationZ((float)(-spinRotation * MathHelper.TwoPi))
                        * Matrix.Invert(Matrix.CreateLookAt(Vector3.Zero, lookVector, Vector3.Up));

                    if (!m_IsTheoreticalProjectile)
                    {
                        GameShell theGame = GameShell.GetTheGame();
                        if (theGame.ActiveGame != null)
                        {
                            var tr = theGame.ActiveGame.TargetRange;
                            // Tail position after this sub-step, built the same way as
                            // oldPosition, so the tested segment covers the ground the bullet
                            // swept during this sub-step.
                            Vector3 newPosition = m_Position - Vector3.Normalize(m_Velocity) * m_Properties.Length;
                            Target hitTarget;
                            Vector3 hitPosition;
                            // On a hit, the impact is recorded with the bullet's diameter and the
                            // bullet stops updating and drawing, so it can't hit a second target.
                            if (tr != null && tr.TestProjectileCollision(oldPosition, newPosition, out hitTarget, out hitPosition))
                            {
                                hitTarget.AddBulletImpact(hitPosition, m_Properties.Diameter);
                                Enabled = false;
                                Visible = false;
                            }
                        }
                    }

                    // Running off the end of the table ends the bullet's life, whether that end
                    // was caused by the time, distance or drop limit.
                    if (lastLowerIndex < 0)
                    {
                        Enabled = false;
                        Visible = false;
                    }
                }
                updateTime += MaxTimeStep;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Shared by all projectiles. While any bullet is rendering its cube map, the scene draw it
        /// triggers can't start another cube map render, which stops the recursion.
        /// </summary>
        static bool bAlreadyDrawing = false;
        public override void PreDraw3D(ref RenderSettings settings, ETechnique technique)
        {
            // Shadow-map passes skip the costly cube map render, since reflections don't affect
            // shadows.
            if ((technique != ETechnique.CreateShadowMap && !bAlreadyDrawing))
            {
                bAlreadyDrawing = true;

                // The cube map is centred one bullet length behind the current position, matching
                // the tail point used for collision.
                Vector3 newPosition = Position - 1.00f * m_Properties.Length * Vector3.Normalize(Velocity);

                m_SceneManager.DrawCubemapScene(m_EnvMapRenderTarget, newPosition, 0.001f, settings.GraphicsDevice);

                // Swaps the placeholder set in LoadContent for the live cube map.
                m_EnvMapEffectParam.SetValue(m_EnvMapRenderTarget);
                bAlreadyDrawing = false;
            }

            base.PreDraw3D(ref settings, technique);
        }

        public override void Draw3D(ref RenderSettings settings, ETechnique technique)
        {
            base.Draw3D(ref settings, technique);
            // Draws the whole precomputed path as one yellow line strip. A table with N samples
            // gives N-1 line segments.
            if (m_DrawTrajectoryLine)
            {
                BulletEngine.VertexPosition[] vertices = new BulletEngine.VertexPosition[m_TrajectoryHistory.Length];

                for (int i = 0; i < vertices.Length; ++i)
                {
                    vertices[i] = new BulletEngine.VertexPosition(m_TrajectoryHistory[i].Position);
                }

                BasicEffect be = new BasicEffect(settings.GraphicsDevice);
                be.DiffuseColor = new Vector3(1.0f, 1.0f, 0);
                be.View = settings.ViewMatrix;
                be.World = Matrix.Identity;
                be.Projection = settings.ProjectionMatrixNear;

                // The line is drawn in two passes: first with the near projection and near
                // viewport, then with the far projection and far viewport. This matches the split
                // depth range the scene uses.
                BulletEngine.SceneManager.SetNearFarViewport(settings.GraphicsDevice, false);

                for (int i = 0; i < 2; ++i)
                {
                    foreach (var pass in be.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        settings.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, vertices, 0, vertices.Length - 1);
                    }

                    be.Projection = settings.ProjectionMatrixFar;
                    BulletEngine.SceneManager.SetNearFarViewport(settings.GraphicsDevice, true);
                }
            }
        }

        /// <summary>
        /// One constant-acceleration step. Gravity plus drag is taken from the start of the step,
        /// then applied to position as 0.5·a·t² plus v·t and to velocity as a·t. Spin simply grows
        /// at the fixed rate.
        /// </summary>
        protected TrajectoryPoint ComputeTrajectoryPoint(TrajectoryPoint previousPoint, TimeSpan timeDelta)
        {
            TrajectoryPoint returnValue = new TrajectoryPoint();

            returnValue.FlightTime = previousPoint.FlightTime + timeDelta.TotalSeconds;

            Vector3 accelerationGravity = new Vector3(0, -9.81f, 0);
            // Drag acts against the air-relative velocity. A zero air-relative speed divides by
            // zero here.
            Vector3 v = previousPoint.Velocity - m_WindVelocity;
            float speed = v.Length();
            // Unit vector opposite the airflow, so a positive deceleration magnitude slows the
            // bullet.
            Vector3 unVelocity = v / -speed;
            Vector3 accelerationDrag = unVelocity * GetDragDeceleration(speed, m_Altitude);

            Vector3 accelerationNet = accelerationGravity + accelerationDrag;

            float timeDeltaSeconds = (float)timeDelta.TotalSeconds;

            returnValue.Position = 0.5f * accelerationNet * timeDeltaSeconds * timeDeltaSeconds
                                 + previousPoint.Velocity * (timeDeltaSeconds)
                                 + previousPoint.Position;
            returnValue.Velocity = accelerationNet * (timeDeltaSeconds)
                                 + previousPoint.Velocity;

            // Cumulative turn count. Update keeps only its fractional part for the visual roll.
            returnValue.SpinRotations = previousPoint.SpinRotations + m_SpinRateRPS * timeDeltaSeconds;

            if (!m_IsTheoreticalProjectile)
            {
                float speedOfSound = GetSpeedOfSound(m_Altitude);
                float speedOfSoundSquared = speedOfSound * speedOfSound;
                // True only in the one step where the ground-frame speed drops from at or above
                // the local speed of sound to below it, so the nudge happens at most once per
                // flight.
                if (previousPoint.Velocity.LengthSquared() >= speedOfSoundSquared && returnValue.Velocity.LengthSquared() < speedOfSoundSquared)
                {
                    // ok, we've passed the sound barrier, randomize the velocity a little bit
                    float maxWiggle = 0.002f;

                    Random r = new Random();

                    Vector2 randValue = new Vector2();
                    // A random point in the square from -1 to 1; points outside the unit circle
                    // are pulled onto its edge. Scaled by maxWiggle, this limits each angle to
                    // 0.002 rad.
                    randValue.X = (float)(r.NextDouble() * 2.0f - 1.0f);
                    randValue.Y = (float)(r.NextDouble() * 2.0f - 1.0f);

                    if (randValue.Length() > 1.0f)
                    {
                        randValue.Normalize();
                    }
                    randValue *= maxWiggle;

                    // Small rotations about X and Y turn the velocity direction slightly without
                    // changing its length.
                    var mat = Matrix.CreateRotationX(randValue.Y) * Matrix.CreateRotationY(-randValue.X);

                    returnValue.Velocity = Vector3.TransformNormal(returnValue.Velocity, mat);
                }
            }


            return returnValue;
        }

        /// <summary>
        /// Fills m_TrajectoryHistory by repeated ComputeTrajectoryPoint calls from the launch
        /// state. The limits are checked against the last point before each step, so the first
        /// point beyond a limit is still recorded. With a 0.01 s step and 10 s limit, that is at
        /// most about 1001 points.
        /// </summary>
        protected void PreComputeTrajectory(double timeStep, float maxTime, float maxDistance, float minHeight)
        {
            List<TrajectoryPoint> historyPoints = new List<TrajectoryPoint>();

            // init at launch position
            TrajectoryPoint currentPoint = new TrajectoryPoint();
            currentPoint.FlightTime = 0;
            currentPoint.Position = m_LaunchPosition;
            currentPoint.Velocity = m_LaunchVelocity;

            // The launch point is always stored, so the table has at least one entry even when the
            // limits stop stepping at once.
            historyPoints.Add(currentPoint);
            // step forward simulation and record points
            if (timeStep > 0 && maxTime > 0 && maxDistance > 0)
            {
                TimeSpan timeDelta = TimeSpan.FromSeconds(timeStep);
                float maxDistanceSqr = maxDistance * maxDistance;
                // Runs while the flight time is under maxTime, the straight-line distance from
                // launch is under maxDistance, and the height is above minHeight.
                for (TrajectoryPoint newPoint; currentPoint.FlightTime < maxTime &&
                    (currentPoint.Position - m_LaunchPosition).LengthSquared() < maxDistanceSqr && minHeight < currentPoint.Position.Y;
                    currentPoint = newPoint)
                {
                    newPoint = ComputeTrajectoryPoint(currentPoint, timeDelta);
                    historyPoints.Add(newPoint);

                    // Guards the strictly increasing time order that the lookups in Update and
                    // GetDropTable depend on.
                    if (newPoint.FlightTime <= currentPoint.FlightTime)
                    {
                        throw new Exception("Bad FlightTime");
                    }
                }
            }

            m_TrajectoryHistory = historyPoints.ToArray();
        }
        /// <summary>
        /// Picks the ballistic coefficient from the highest-indexed entry whose MinSpeed is below
        /// Speed. It then scales the G1 deceleration by the air-density ratio and divides by that
        /// coefficient. For M118LR at 2000 fps (about 610 m/s), the 1800 fps entry applies, giving
        /// 0.487.
        /// </summary>
        protected float GetDragDeceleration(float Speed, float altitude)
        {
            float ballistic_coefficient = 0.0f;
            // Searching from the end assumes entries are sorted by rising MinSpeed; the first
            // match found is the highest band that still applies.
            for (int i = m_Properties.G1BallisticCoefficients.Length - 1; i >= 0; i -= 1)
            {
                if (Speed > m_Properties.G1BallisticCoefficients[i].MinSpeed)
                {
                    ballistic_coefficient = m_Properties.G1BallisticCoefficients[i].BC;
                    break;
                }
            }

            // At altitude 0 the density ratio is 1, so the result is the plain G1 value divided by
            // the coefficient.
            return GetAirDensityRatio(altitude) * GetG1DragDeceleration(Speed) / ballistic_coefficient;
        }
        /// <summary>
        /// Piecewise power law in feet per second. The speed band is found by walking the
        /// thresholds from the top down, and the result is coefficient × fps^exponent, converted
        /// back to m/s². For example, 2000 fps falls in the band above 1890 and uses exponent
        /// 1.625.
        /// </summary>
        protected static float GetG1DragDeceleration(float Speed)
        {
            double fps = Units.ConvertMpsToFps(Speed);

            double dragCoefficient = 0.0;
            double dragExponent = 0.0;
            // Speeds of 0 fps or below match no band, so the coefficient stays 0 and the
            // deceleration is 0.
            if (fps > 4230)
            {
                dragCoefficient = 1.477404177730177e-4;
                dragExponent = 1.9565;
            }
            else if (fps > 3680)
            {
                dragCoefficient = 1.920339268755614e-4;
                dragExponent = 1.9250;
            }
            else if (fps > 3450)
            {
                dragCoefficient = 2.894751026819746e-4;
                dragExponent = 1.8750;
            }
            else if (fps > 3295)
            {
                dragCoefficient = 4.349905111115636e-4;
                dragExponent = 1.8250;
            }
            else if (fps > 3130)
            {
                dragCoefficient = 6.520421871892662e-4;
                dragExponent = 1.7750;
            }
            else if (fps > 2960)
            {
                dragCoefficient = 9.748073694078696e-4;
                dragExponent = 1.7250;
            }
            else if (fps > 2830)
            {
                dragCoefficient = 1.453721560187286e-3;
                dragExponent = 1.6750;
            }
            else if (fps > 2680)
            {
                dragCoefficient = 2.162887202930376e-3;
                dragExponent = 1.6250;
            }
            else if (fps > 2460)
            {
                dragCoefficient = 3.209559783129881e-3;
                dragExponent = 1.5750;
            }
            else if (fps > 2225)
            {
                dragCoefficient = 3.904368218691249e-3;
                dragExponent = 1.550;
            }
            else if (fps > 2015)
            {
                dragCoefficient = 3.222942271262336e-3;
                dragExponent = 1.575;
            }
            else if (fps > 1890)
            {
                dragCoefficient = 2.203329542297809e-3;
                dragExponent = 1.625;
            }
            else if (fps > 1810)
            {
                dragCoefficient = 1.511001028891904e-3;
                dragExponent = 1.675;
            }
            else if (fps > 1730)
            {
                dragCoefficient = 8.609957592468259e-4;
                dragExponent = 1.750;
            }
            else if (fps > 1595)
            {
                dragCoefficient = 4.086146797305117e-4;
                dragExponent = 1.850;
            }
            else if (fps > 1520)
            {
                dragCoefficient = 1.954473210037398e-4;
                dragExponent = 1.950;
            }
            else if (fps > 1420)
            {
                dragCoefficient = 5.431896266462351e-5;
                dragExponent = 2.125;
            }
            else if (fps > 1360)
            {
                dragCoefficient = 8.847742581674416e-6;
                dragExponent = 2.375;
            }
            else if (fps > 1315)
            {
                dragCoefficient = 1.456922328720298e-6;
                dragExponent = 2.625;
            }
            else if (fps > 1280)
            {
                dragCoefficient = 2.419485191895565e-7;
                dragExponent = 2.875;
            }
            else if (fps > 1220)
            {
                dragCoefficient = 1.657956321067612e-8;
                dragExponent = 3.250;
            }
            else if (fps > 1185)
            {
                dragCoefficient = 4.745469537157371e-10;
                dragExponent = 3.750;
            }
            else if (fps > 1150)
            {
                dragCoefficient = 1.379746590025088e-11;
                dragExponent = 4.250;
            }
            else if (fps > 1100)
            {
                dragCoefficient = 4.070157961147882e-13;
                dragExponent = 4.750;
            }
            else if (fps > 1060)
            {
                dragCoefficient = 2.938236954847331e-14;
                dragExponent = 5.125;
            }
            else if (fps > 1025)
            {
                dragCoefficient = 1.228597370774746e-14;
                dragExponent = 5.250;
            }
            else if (fps > 980)
            {
                dragCoefficient = 2.916938264100495e-14;
                dragExponent = 5.125;
            }
            else if (fps > 945)
            {
                dragCoefficient = 3.855099424807451e-13;
                dragExponent = 4.750;
            }
            else if (fps > 905)
            {
                dragCoefficient = 1.185097045689854e-11;
                dragExponent = 4.250;
            }
            else if (fps > 860)
            {
                dragCoefficient = 3.566129470974951e-10;
                dragExponent = 3.750;
            }
            else if (fps > 810)
            {
                dragCoefficient = 1.045513263966272e-8;
                dragExponent = 3.250;
            }
            else if (fps > 780)
            {
                dragCoefficient = 1.291159200846216e-7;
                dragExponent = 2.875;
            }
            else if (fps > 750)
            {
                dragCoefficient = 6.824429329105383e-7;
                dragExponent = 2.625;
            }
            else if (fps > 700)
            {
                dragCoefficient = 3.569169672385163e-6;
                dragExponent = 2.375;
            }
            else if (fps > 640)
            {
                dragCoefficient = 1.839015095899579e-5;
                dragExponent = 2.125;
            }
            else if (fps > 600)
            {
                dragCoefficient = 5.71117468873424e-5;
                dragExponent = 1.950;
            }
            else if (fps > 550)
            {
                dragCoefficient = 9.226557091973427e-5;
                dragExponent = 1.875;
            }
            else if (fps > 250)
            {
                dragCoefficient = 9.337991957131389e-5;
                dragExponent = 1.875;
            }
            else if (fps > 100)
            {
                dragCoefficient = 7.225247327590413e-5;
                dragExponent = 1.925;
            }
            else if (fps > 65)
            {
                dragCoefficient = 5.792684957074546e-5;
                dragExponent = 1.975;
            }
            else if (fps > 0)
            {
                dragCoefficient = 5.206214107320588e-5;
                dragExponent = 2.000;
            }
            double DragCoefficientRetard = dragCoefficient * Math.Pow(fps, dragExponent);
            return Units.ConvertFpsToMps((float)DragCoefficientRetard);
        }

        /// <summary>
        /// MinSpeed is in m/s and is compared with air-relative speed. BC is the coefficient used
        /// above that speed.
        /// </summary>
        public struct BallisticCoefficient
        {
            public float MinSpeed;
            public float BC;

            public BallisticCoefficient(float MinSpeedIn, float BCIn)
            {
                MinSpeed = MinSpeedIn;
                BC = BCIn;
            }
        };

        /// <summary>
        /// Linear fit in °C from the standard-atmosphere temperature. At altitude 0 that is 15 °C,
        /// giving 331.3 + 0.606 × 15 ≈ 340.4 m/s.
        /// </summary>
        public static float GetSpeedOfSound(float altitudeMeters)
        {
            double kelvinToCelsiusOffset = 273.15;
            double temperatureCelsius = GetAirTemperatureAtAltitude(altitudeMeters) - kelvinToCelsiusOffset;

            // from wikipedia page on "Speed of Sound"
            double a = 331.3;
            double b = 0.606;

            double soundSpeedMps = a + b * temperatureCelsius;

            return (float)soundSpeedMps;
        }

        /// <summary>
        /// Temperature in kelvin falls 6.5 K per 1000 m from 288.15 K, so 1000 m gives 281.65 K.
        /// The linear model has no lower limit.
        /// </summary>
        protected static double GetAirTemperatureAtAltitude(float altitudeMeters)
        {
            double temperatureSeaLevelK = 288.15; // from http://en.wikipedia.org/wiki/Atmospheric_model#The_U.S._standard_atmosphere
            double temperatureLapseRate = 0.0065; // from http://en.wikipedia.org/wiki/Lapse_rate

            double currentTemperature = temperatureSeaLevelK - (temperatureLapseRate * altitudeMeters);

            return currentTemperature;
        }

        /// <summary>
        /// Pressure comes from the barometric formula with a constant lapse rate. Density then
        /// follows from the ideal gas law, ρ = p·M / (R·T), using the temperature from
        /// GetAirTemperatureAtAltitude.
        /// </summary>
        protected static float GetAirDensityAtAltitude(float altitudeMeters)
        {
            double temperatureSeaLevel = 288.15;
            double pressureSeaLevel = 101325.0f;
            double temperatureLapseRate = 0.0065;

            double idealGasConstantJoulesPerMolPerKelvin = 8.31447;
            double airMolarMass = 0.0289644;  // in Kg
            double gravityAccel = 9.80665;


            double currentTemperature = GetAirTemperatureAtAltitude(altitudeMeters);

            // Exponent g·M / (L·R), which comes to about 5.256 with these constants.
            double exponent = gravityAccel * airMolarMass / (temperatureLapseRate * idealGasConstantJoulesPerMolPerKelvin);
            double pressure = pressureSeaLevel * Math.Pow(1 - temperatureLapseRate * altitudeMeters / temperatureSeaLevel, exponent);

            double density = pressure * airMolarMass / (idealGasConstantJoulesPerMolPerKelvin * currentTemperature);

            return (float)density;
        }

        /// <summary>
        /// Sea-level density, computed once when the type is initialized. GetAirDensityAtAltitude
        /// uses only local constants, so the initializer order doesn't matter.
        /// </summary>
        static float StandardAirDensity = GetAirDensityAtAltitude(0.0f);
        /// <summary>
        /// Ratio to sea level: 1 at altitude 0, and below 1 higher up, so thinner air scales drag
        /// down.
        /// </summary>
        public static float GetAirDensityRatio(float altitudeMeters)
        {
            float currentAirDensity = GetAirDensityAtAltitude(altitudeMeters);

            return currentAirDensity / StandardAirDensity;
        }

        /// <summary>
        /// FlightTime is in seconds since launch, and SpinRotations is the cumulative turn count. A
        /// new point starts with every field at zero.
        /// </summary>
        public struct TrajectoryPoint
        {
            public double FlightTime;
            public Vector3 Position;
            public Vector3 Velocity;
            public double SpinRotations;
        }

        /// <summary>
        /// Samples the precomputed trajectory at fixed steps along Z, assuming flight along
        /// negative Z. Returned points have Y lowered by sightOffset. When the table ends before
        /// maxDist, its last sample is added without the offset and sampling stops.
        /// </summary>
        public List<TrajectoryPoint> GetDropTable(int startDist, int maxDist, int distIncrement, float sightOffset,
            bool includeZeroDist, bool stopAtSonicBarrier)
        {
            if (m_TrajectoryHistory == null)
            {
                throw new Exception("Must pre-compute to get drop table");
            }

            var retVal = new List<TrajectoryPoint>();

            int lastLowerIndex = 0;
            // Starts at startDist when includeZeroDist is set, otherwise one step later. A
            // distIncrement of 0 or less would never advance dist.
            for (int dist = startDist + (includeZeroDist ? 0 : distIncrement); dist <= maxDist; dist += distIncrement)
            {
                // update the lastLowerIndex, Stop if dead
                while (lastLowerIndex + 1 < m_TrajectoryHistory.Length
                    && Math.Abs(m_TrajectoryHistory[lastLowerIndex + 1].Position.Z) < dist)
                {
                    // The index only moves forward because dist only rises, so the whole table is
                    // scanned once across all distances.
                    ++lastLowerIndex;
                }
                if (lastLowerIndex + 1 >= m_TrajectoryHistory.Length)
                {
                    retVal.Add(m_TrajectoryHistory[m_TrajectoryHistory.Length - 1]);
                    break;
                }

                // we are within the interval.  We have to interpolate.

                // 0 = lastLowerIndex; 1 = lastLowerIndex + 1;  j_pos(i) is position z of trajectory_sample i
                // want to find z st ((dist - j_pos(0)) * zeta + j_pos(0)) = z
                // z = (dist - j_pos(0)) / (j_pos(1) - j_pos(0))
                double here = m_TrajectoryHistory[lastLowerIndex].Position.Z;
                double there = m_TrajectoryHistory[lastLowerIndex + 1].Position.Z;
                // Fraction between the two samples for a target Z of -dist. For samples at Z -90
                // and -110 with dist 100, alpha is 0.5.
                float alpha = (float)(( - dist - here)   /  (there - here));

                TrajectoryPoint newPoint = new TrajectoryPoint();
                newPoint.FlightTime = m_TrajectoryHistory[lastLowerIndex].FlightTime * (1 - alpha) + m_TrajectoryHistory[lastLowerIndex + 1].FlightTime * alpha;
                newPoint.Position = m_TrajectoryHistory[lastLowerIndex].Position * (1 - alpha) + m_TrajectoryHistory[lastLowerIndex + 1].Position * alpha;
                newPoint.Velocity = m_TrajectoryHistory[lastLowerIndex].Velocity * (1 - alpha) + m_TrajectoryHistory[lastLowerIndex + 1].Velocity * alpha;
                newPoint.SpinRotations = m_TrajectoryHistory[lastLowerIndex].SpinRotations * (1 - alpha) + m_TrajectoryHistory[lastLowerIndex + 1].SpinRotations * alpha;
                // stop if we are transsonic
                if (stopAtSonicBarrier && newPoint.Velocity.Length() < 340)
                {
                    // Uses a fixed 340 m/s threshold on the interpolated ground-frame speed, not
                    // GetSpeedOfSound. The sample that falls below it is left out.
                    break;
                }

                // Applied only to the returned copy; the stored history keeps the raw heights.
                newPoint.Position.Y -= sightOffset;

                retVal.Add(newPoint);
            }
            return retVal;
        }

        /// <summary>
        /// Self-check of the interpolation and physics. It fires an M118LR bullet at 788 m/s along
        /// Vector3.Backward with no wind at sea level, runs 60 updates of 17 ms (1.02 s of flight),
        /// and throws if the position or Z velocity is outside fixed ranges.
        /// </summary>
        public static void UnitTest()
        {
            TimeSpan zero = new TimeSpan(0);
            var launchClock = new BulletEngine.DualGameTime(zero, zero, zero, zero);

            // Marked theoretical, so no collision testing or random nudge takes place and the
            // result is repeatable.
            var proj = new Projectile(new BulletEngine.SceneManager(GameShell.GetTheGame()), Vector3.Zero, Vector3.Backward * 788, Vector3.Zero, 0.0f, 0.200f, launchClock 
                , Bullet_M118_LR, 2000.0f, 100.0f, true);

            // Builds the table again with the same limits the constructor already derives from
            // 2000 and 100.
            proj.PreComputeTrajectory(MaxTimeStep, 10, 2000, -100);

            var curClock = launchClock;
            var ts = new TimeSpan(0, 0, 0, 0, 17);


            for (int i = 0; i < 60; ++i)
            {
                curClock = new BulletEngine.DualGameTime(zero, zero, curClock.TotalGameTime.Add(ts), ts);
                proj.Update(curClock);
            }

            // Expected after 1.02 s: Z between 600 and 650 m, a drop to between -4.5 and -3.5 m,
            // and a Z velocity between 450 and 500 m/s.
            if (proj.Position.Z < 600 || 650 < proj.Position.Z
                || proj.Position.Y < -4.5 || -3.5 < proj.Position.Y
                || proj.Velocity.Z < 450 || 500 < proj.Velocity.Z)
            {
                throw new Exception("Projectile value is out of expected range");
            }
        }
    }
}
