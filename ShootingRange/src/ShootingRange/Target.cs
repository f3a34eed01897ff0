/*
 * Represents a shootable target board that records bullet impacts, scores them and draws a text
 * label beneath itself. Impacts are added in world coordinates and kept in firing order, so
 * GetRecentImpacts can return them newest first. The two scoring methods then judge each impact
 * against the bullseye ring table or the zombie sweet-spot box. LineIntersect tests a shot segment
 * against the target face, and MoveTarget carries existing impacts along when the target shifts or
 * turns. For drawing, PreDraw3D rebuilds the label texture and quad whenever the text changes, and
 * Draw3D renders the label, impacts, model and decals in that order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BulletEngine;
using VertexPosition = BulletEngine.VertexPosition;

namespace ShootingRange
{
    public class Target : SceneModelObject
    {
        public enum EStyle
        {
            Bullseye,
            Silhouette,
            Grid,
            Zombie,
            Wear40cm,
        }

        /// <summary>
        /// Callers set this freely; PrepareTextMesh compares it with m_CachedTextToShowBelowTarget
        /// to decide when to rebuild the label.
        /// </summary>
        public string TextToShowBelowTarget;
        private EStyle m_Style;
        private String m_CachedTextToShowBelowTarget;
        protected RenderTarget2D m_TextRenderTarget;
        protected Texture2D m_TextTexture;
        protected SpriteBatch m_SpriteBatch;
        protected MeshCustomVertex<VertexPositionTexture> m_TextMesh;
        /// <summary>
        /// Impacts are appended in firing order, so the last element is always the newest, which
        /// GetRecentImpacts relies on.
        /// </summary>
        private List<BulletImpact> m_BulletImpacts = new List<BulletImpact>();

        public Target(SceneManager scene, Vector3 pos, EStyle style)
            : base(scene, 10)
        {
            m_Position = pos;
            m_Style = style;
            // The radius is set to 2 here, wider than a one-unit target face.
            m_BoundingSphere.Radius = 2.0f;
        }

        public override void RemoveFromGame()
        {
            // Impacts are removed before the base call so none is left in the scene after the
            // target goes.
            foreach (BulletImpact impact in m_BulletImpacts)
            {
                impact.RemoveFromGame();
            }
            base.RemoveFromGame();
        }

        public override void Initialize()
        {
            // The label mesh is a child component whose vertices PrepareTextMesh supplies later;
            // until then it has no geometry.
            m_TextMesh = new MeshCustomVertex<VertexPositionTexture>(m_SceneManager, SetupTextEffect, OverrideTextEffect, 10);
            AddComponent(m_TextMesh);
            base.Initialize();
        }

        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            // Zombie targets get their own model; every other style shares the same board model.
            switch (m_Style)
            {
                case EStyle.Zombie:
                    m_Model = Game.Content.Load<Model>("Model/TargetZombie");
                    break;
                default:
                    m_Model = Game.Content.Load<Model>("Model/Target1m");
                    break;
            }

            base.LoadContent(GraphicsDevice);

            Texture2D tex = null;
            // Wear40cm has no case, so tex stays null and its model keeps the textures it loaded
            // with.
            switch (m_Style)
            {
                case EStyle.Bullseye:
                    tex = Game.Content.Load<Texture2D>("Texture/Target1m_bullseye_200m_soft");
                    break;
                case EStyle.Grid:
                    tex = Game.Content.Load<Texture2D>("Texture/Target1m_cmgrid");
                    break;
                case EStyle.Silhouette:
                    tex = Game.Content.Load<Texture2D>("Texture/Target1m_silhouette_soft");
                    break;
                case EStyle.Zombie:
                    tex = Game.Content.Load<Texture2D>("Texture/ZombieV2");
                    break;
            }
            if (tex != null)
            {
                // The first effect of the first mesh receives the style texture, and a second
                // effect, when present, is set to plain white.
                if (m_Model.Meshes[0].Effects.Count > 0)
                {
                    Effect effect = m_Model.Meshes[0].Effects[0];
                    if (effect is DrawModelEffect)
                    {
                        DrawModelEffect modelEffect = (DrawModelEffect)effect;
                        modelEffect.DiffuseTexture = tex;
                    }
                }
                if (m_Model.Meshes[0].Effects.Count > 1)
                {
                    Effect effect = m_Model.Meshes[0].Effects[1];
                    if (effect is DrawModelEffect)
                    {
                        DrawModelEffect modelEffect = (DrawModelEffect)effect;
                        modelEffect.DiffuseTexture = GameShell.GetTheGame().whiteTex;
                    }
                }
            }

            m_SpriteBatch = new SpriteBatch(GraphicsDevice);

            m_TextMesh.Effect = new BasicEffect(GraphicsDevice);
            // It is hidden here and drawn explicitly from Draw3D instead.
            m_TextMesh.Visible = false;
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(DualGameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void PreDraw3D(ref SceneObject.RenderSettings settings, SceneObject.ETechnique technique)
        {
            // The label is prepared before the base pre-draw, so a rebuilt texture and quad are
            // ready for this frame's Draw3D.
            PrepareTextMesh(ref settings, technique);
            base.PreDraw3D(ref settings, technique);
        }

        public override void Draw3D(ref SceneObject.RenderSettings settings, SceneObject.ETechnique technique)
        {
            m_TextMesh.Draw3D(ref settings, technique);
            // Impacts draw after the label but before the model.
            foreach (BulletImpact impact in m_BulletImpacts)
            {
                impact.Draw3D(ref settings, technique);
            }

            // The sweet-spot wireframe appears only for zombie targets with diagnostics enabled.
            if (BulletEngine.GameBase.EnableDiagnostics)
            {
                if (m_Style == EStyle.Zombie)
                {
                    // draw a wireframe over where the sweet spot is
                    Vector3[] corners = ZombieSweetSpot.GetCorners();
                    VertexPosition[] vertices = new VertexPosition[corners.Length];
                    for (int i = 0; i < corners.Length; i++)
                    {
                        vertices[i] = new VertexPosition(corners[i]);
                    }
                    BasicEffect effect = new BasicEffect(settings.GraphicsDevice);
                    effect.DiffuseColor = new Vector3(1.0f, 1.0f, 0);
                    effect.View = settings.ViewMatrix;
                    effect.World = Matrix.CreateScale(m_LocalScale) * m_LocalRotation * Matrix.CreateTranslation(m_Position);
                    effect.Projection = settings.ProjectionMatrixNear;

                    SceneManager.SetNearFarViewport(settings.GraphicsDevice, false);
                    // The wireframe is drawn twice, first with the near projection and viewport
                    // and then with the far ones, matching the split used in SetupTextEffect.
                    for (int i = 0; i < 2; ++i)
                    {
                        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            // A line strip through the eight box corners draws seven connected
                            // segments, not a closed box.
                            settings.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, vertices, 0, corners.Length - 1);
                        }
                        effect.Projection = settings.ProjectionMatrixFar;
                        SceneManager.SetNearFarViewport(settings.GraphicsDevice, true);
                    }
                    effect.Dispose();
                }
            }

            // The model and decals are drawn with clockwise culling, and counter-clockwise culling
            // is restored afterwards for later objects.
            settings.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
            base.Draw3D(ref settings, technique);
            foreach (BulletImpact impact in m_BulletImpacts)
            {
                impact.DrawDecal(ref settings, technique);
            }
            settings.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        private void PrepareTextMesh(ref SceneObject.RenderSettings settings, SceneObject.ETechnique technique)
        {
            if (!String.IsNullOrEmpty(TextToShowBelowTarget))
            {
                // The label is rebuilt only during shadow-map techniques, and only when no texture
                // exists yet or the text has changed.
                if (technique == SceneObject.ETechnique.CreateShadowMap || technique == SceneObject.ETechnique.LightWithShadowMap)
                {
                    if (m_TextRenderTarget == null || m_TextTexture == null || m_CachedTextToShowBelowTarget != TextToShowBelowTarget)
                    {
                        m_CachedTextToShowBelowTarget = TextToShowBelowTarget;
                        Vector2 size = GameShell.MeasureText(m_CachedTextToShowBelowTarget);
                        if (m_TextRenderTarget != null)
                            m_TextRenderTarget.Dispose();
                        // The render target is sized to the measured text in pixels, and the
                        // previous one is disposed first.
                        m_TextRenderTarget = new RenderTarget2D(settings.GraphicsDevice, (int)size.X, (int)size.Y);
                        m_TextTexture = null;

                        settings.GraphicsDevice.SetRenderTarget(m_TextRenderTarget);
                        // The label is drawn as black text on opaque white.
                        settings.GraphicsDevice.Clear(new Color(255, 255, 255, 255));
                        m_SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                        GameShell.DrawText(m_CachedTextToShowBelowTarget, Point.Zero, Color.Black, m_SpriteBatch);
                        m_SpriteBatch.End();
                        settings.GraphicsDevice.SetRenderTarget(null);

                        m_TextTexture = m_TextRenderTarget;

                        // The quad is 0.25 units tall with its centre 1.375 units below the target
                        // centre and 0.1 units in front of it. For example, text measuring 100×20
                        // pixels gives a ratio of 5, so the quad is 1.25 units wide.
                        float height = 0.5f * 0.25f;
                        // The vertices are fixed in world space from m_Position when built, which
                        // is why SetupTextEffect uses an identity World matrix.
                        Vector3 basePos = m_Position + new Vector3(0.0f, -1.5f + height, 0.1f);
                        float ratio = size.X / size.Y;
                        VertexPositionTexture[] verts = new VertexPositionTexture[]
                        {
                            new VertexPositionTexture(basePos + new Vector3(-height * ratio, height, 0.0f), new Vector2(0.0f, 0.0f)),
                            new VertexPositionTexture(basePos + new Vector3(height * ratio, height, 0.0f), new Vector2(1.0f, 0.0f)),
                            new VertexPositionTexture(basePos + new Vector3(-height * ratio, -height, 0.0f), new Vector2(0.0f, 1.0f)),
                            new VertexPositionTexture(basePos + new Vector3(height * ratio, -height, 0.0f), new Vector2(1.0f, 1.0f)),
                        };
                        m_TextMesh.VertexData = verts;
                        m_TextMesh.PrimitiveType = PrimitiveType.TriangleStrip;
                    }
                }
            }
        }

        private bool SetupTextEffect(Effect effect, SceneObject.RenderSettings settings, SceneObject.ETechnique technique, int passNum)
        {
            BasicEffect basicEffect = (BasicEffect)effect;
            // Pass 0 uses the near viewport and projection, and pass 1 the far ones.
            SceneManager.SetNearFarViewport(settings.GraphicsDevice, passNum == 1);
            basicEffect.TextureEnabled = true;
            basicEffect.Texture = m_TextTexture;
            basicEffect.PreferPerPixelLighting = true;
            basicEffect.World = Matrix.Identity;
            basicEffect.Projection = passNum == 0 ? settings.ProjectionMatrixNear : settings.ProjectionMatrixFar;
            basicEffect.View = settings.ViewMatrix;
            basicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
            return true;
        }
        private static void OverrideTextEffect(Effect effect, EffectPass effectPass, SceneObject.RenderSettings settings)
        {
            settings.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            settings.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            settings.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            settings.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
        }

        /// <summary>
        /// The ray is tested against the target's plane in target-relative space. Vector3.Backward
        /// is (0,0,1), so denom is the segment's Z extent, and it is zero when the segment runs
        /// parallel to the face.
        /// </summary>
        public bool LineIntersect(Vector3 startPoint, Vector3 endPoint, out Vector3 hitPoint)
        {
            hitPoint = Vector3.Zero;

            // make the start and end points relative to the target for collision calculations
            startPoint -= m_Position;
            endPoint -= m_Position;

            // do some vector calculations
            Vector3 rayDir = endPoint - startPoint;
            float denom = Vector3.Dot(Vector3.Backward, rayDir);

            // check for divide by zero
            if (denom == 0f)
                return false;

            float numer = -Vector3.Dot(Vector3.Backward, startPoint);

            // t is the fraction along the segment where it crosses the plane; values outside 0 to
            // 1 mean the crossing lies beyond the segment's ends.
            float t = numer / denom;
            if (t < 0f || t > 1f)
                return false;

            hitPoint = startPoint + t * rayDir + m_Position;

            // The world-space hit point is undone by the target's scale and rotation, so the face
            // is tested as a unit square from -0.5 to 0.5 in local X and Y.
            Matrix invTransformMatrix = Matrix.Invert(Matrix.CreateScale(m_LocalScale) * m_LocalRotation);
            Vector3 localHitPoint = Vector3.Transform(hitPoint - Position, invTransformMatrix);
            if (localHitPoint.X < -0.5f || localHitPoint.X > 0.5f)
                return false;
            if (localHitPoint.Y < -0.5f || localHitPoint.Y > 0.5f)
                return false;

            return true;
        }

        public struct PointRing
        {
            public PointRing(int score, float radius)
            {
                Score = score;
                OuterRadius = radius;
                IsX = false;
            }

            public PointRing(int score, float radius, bool isX)
            {
                Score = score;
                OuterRadius = radius;
                IsX = isX;
            }

            public bool IsX;
            public int Score;
            public float OuterRadius;
        }

        /// <summary>
        /// Rings run from innermost outward, and scoring takes the first ring that contains the
        /// impact, so this order matters. The innermost ring scores 10 with the X flag, and the
        /// next ring also scores 10 without it.
        /// </summary>
        public static readonly PointRing[] PointRings_200m = new PointRing[]{
            new PointRing(10, Units.ConvertInToM(1.5f), true),
            new PointRing(10, Units.ConvertInToM(3.5f)),
            new PointRing(9, Units.ConvertInToM(6.5f)),
            new PointRing(8, Units.ConvertInToM(9.5f)),
            new PointRing(7, Units.ConvertInToM(12.5f)),
            new PointRing(6, Units.ConvertInToM(15.5f)),
            new PointRing(5, Units.ConvertInToM(18.5f)),
        };

        // Zombie specific
        public static readonly BoundingBox ZombieSweetSpot = new BoundingBox(new Vector3(-0.15f, 0.17f, -0.1f), new Vector3(0.02f, 0.36f, 0.1f));

        /// <summary>
        /// Add a bullet impact in world coordinates
        /// </summary>
        public void AddBulletImpact(Vector3 pos, float diameter)
        {
            // Zombie targets spawn blood particles; every other style spawns impact smoke.
            String particleSettingsFilename = m_Style == EStyle.Zombie ? "ParticleSettingsZombieBlood" : "ParticleSettingsImpactSmoke";
            BulletImpact bulletImpact = new BulletImpact(m_SceneManager, pos, diameter, particleSettingsFilename);
            // Each impact is kept in the list for scoring and moving, and is also added as a
            // component.
            m_BulletImpacts.Add(bulletImpact);
            AddComponent(bulletImpact);
        }

        /// <summary>
        /// Get the game object for the most recent bullet impacts
        /// </summary>
        public BulletImpact[] GetRecentImpacts(int numImpacts, bool asGroup)
        {
            // Impacts come back newest first, and at most the requested number are returned. When
            // numImpacts is zero the array is empty, unless asGroup is set, in which case the
            // modulo divides by zero and throws.
            int count = Math.Min(m_BulletImpacts.Count, numImpacts);
            if (asGroup)
            {
                // When asGroup is set, only the latest incomplete group is returned. For example,
                // 7 impacts in groups of 3 give 1 + 6 % 3 = 1, and 9 impacts give 1 + 8 % 3 = 3.
                // With no impacts, 1 + (-1 % n) is 0.
                count = Math.Min(count, 1 + ((m_BulletImpacts.Count - 1) % numImpacts));
            }

            BulletImpact[] result = new BulletImpact[count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = m_BulletImpacts[m_BulletImpacts.Count - 1 - i];
            }

            return result;
        }

        /// <summary>
        /// Calculate the score of an impact on the bullseye as measured in points
        /// </summary>
        public int ScoreBulletImpactBullseye(BulletImpact impact, out bool isX)
        {
            isX = false;

            // convert to local units
            Vector3 localPos = (impact.Position - Position) / m_LocalScale;

            // Get the distance from the impact to the target center
            // (We're ignore the 3rd dimension, isn't everything 2D at 200m?)
            float dist = localPos.Length();

            // The distance includes the local Z offset and is compared with the ring radii after
            // dividing by scale. An impact beyond the outermost ring scores 0 and is not an X.
            foreach (PointRing point in PointRings_200m)
            {
                if (dist < point.OuterRadius)
                {
                    isX = point.IsX;
                    return point.Score;
                }
            }
            return 0;
        }

        /// <summary>
        /// Calculates whether there is a kill on the zombie target
        /// </summary>
        public bool ScoreBulletImpactZombie(BulletImpact impact)
        {
            // convert to local units
            Vector3 localPos = impact.Position - Position;
            // The offset is unrotated and then unscaled, so the fixed local sweet-spot box applies
            // however the target is turned or sized.
            Vector3 relativePos = Vector3.Transform(localPos, Matrix.Invert(m_LocalRotation)) / m_LocalScale;
            // An impact touching the box's boundary also counts as a kill, because only Disjoint
            // is rejected.
            if (ZombieSweetSpot.Contains(relativePos) != ContainmentType.Disjoint)
                return true;
            return false;
        }

        /// <summary>
        /// Move the target, so that the impacts are also moved at the same time
        /// </summary>
        /// <param name="movementDelta">The difference between the previous Position property and the new Position property</param>
        /// <param name="localRotation">The new local rotation</param>
        public void MoveTarget(Vector3 movementDelta, Matrix localRotation)
        {
            // rotate the impacts around by the same amount as the target, since some
            // targets are rotatable at the cost of points
            Matrix oldLocalRotationInv = Matrix.Invert(m_LocalRotation);

            foreach (BulletImpact impact in m_BulletImpacts)
            {
                Vector3 originalOffset = impact.Position - Position;
                // Each impact's offset is rotated back by the old rotation and then forward by the
                // new one, and the movement delta is added. For example, with the rotation
                // unchanged and a delta of (0,0,-5), every impact moves by (0,0,-5).
                Vector3 offset = movementDelta + Vector3.Transform(Vector3.Transform(originalOffset, oldLocalRotationInv), localRotation);
                impact.MoveImpact(offset - originalOffset);
            }
            // The position and rotation are updated only after the impacts move, because the loop
            // reads the old Position and m_LocalRotation.
            m_Position += movementDelta;
            m_LocalRotation = localRotation;
        }
    }
}
