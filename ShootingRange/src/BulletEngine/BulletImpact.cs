/*
 * A single bullet strike in the scene. The constructor attaches a particle system, and Initialize
 * emits a fixed burst of particles at the hit point. The object also owns a quad decal mesh that
 * is kept invisible and drawn only when the caller invokes DrawDecal. Calls must come in the order
 * constructor, Initialize, then LoadContent, because LoadContent and RemoveFromGame both use the
 * decal mesh that Initialize creates. The bullet model is flattened into a disk of the impact
 * diameter, and its own draw state writes no colour channels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BulletEngine
{
    public class BulletImpact : SceneModelObject
    {
        /// <summary>
        /// The whole burst is emitted once, in Initialize; no particles are added after that.
        /// </summary>
        private const int numImpactParticles = 30;

        private float m_Diameter;

        private ParticleSystem m_ParticleSystem;

        private Texture2D m_DecalTexture;
        private MeshCustomVertex<VertexPositionNormalTexture> m_DecalMesh;

        /// <summary>
        /// Depth shift used for the far-projection pass. Both the model's depth-state override and
        /// the decal setup read it, so the two stay at matching depths.
        /// </summary>
        private static float s_FarProjectionDepthOffset = 0.01f;
        /// <summary>
        /// Writes none of the RGBA channels, so whatever is drawn with this state leaves the colour
        /// buffer unchanged.
        /// </summary>
        private static BlendState noColorWriteBS = new BlendState
        {
            AlphaBlendFunction = BlendFunction.Add,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.Zero,
            ColorWriteChannels = ColorWriteChannels.None,
        };

        public BulletImpact(SceneManager scene, Vector3 pos, float diameter, string impactParticleSystemName)
            : base(scene, ERenderGroup.Translucent)
        {
            this.m_Position = pos;
            this.m_Diameter = diameter;

            this.m_LocalRotation = Matrix.Identity;
            // A z scale of 0.0001 squashes the model into a disk of the bullet's diameter.
            this.m_LocalScale = new Vector3(this.m_Diameter, this.m_Diameter, 0.0001f);
            this.m_Position.Z += 0.003f;                          // nudge the bullet hole off the target's face

            this.Visible = false;
            this.m_BoundingSphere.Radius = 0.1f;

            m_ParticleSystem = new ParticleSystem(scene, impactParticleSystemName);
            AddComponent(m_ParticleSystem);
        }

        public override void RemoveFromGame()
        {
            m_ParticleSystem.RemoveFromGame();
            // Needs Initialize to have run, because that is where m_DecalMesh is created.
            this.m_DecalMesh.RemoveFromGame();
            base.RemoveFromGame();
        }

        public override void Initialize()
        {
            // A ±1 quad, which the decal's world scale of m_Diameter turns into a square 2 ×
            // diameter wide. Its UVs put u along the quad's downward y and v along x. In
            // TriangleStrip order, the four vertices form two triangles.
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[]
            {
                new VertexPositionNormalTexture(new Vector3(-1,  1, 0), Vector3.UnitZ, new Vector2(0,0)),
                new VertexPositionNormalTexture(new Vector3( 1,  1, 0), Vector3.UnitZ, new Vector2(0,1)),
                new VertexPositionNormalTexture(new Vector3(-1, -1, 0), Vector3.UnitZ, new Vector2(1,0)),
                new VertexPositionNormalTexture(new Vector3( 1, -1, 0), Vector3.UnitZ, new Vector2(1,1))
            };

            // Put in the render group just after Translucent, and hidden, so it draws only through
            // the explicit DrawDecal call.
            m_DecalMesh = new MeshCustomVertex<VertexPositionNormalTexture>(
                m_SceneManager,
                SetupDecalEffect,
                OverrideDecalEffect,
                (int)ERenderGroup.Translucent + 1);
            m_DecalMesh.VertexData = vertices;
            m_DecalMesh.PrimitiveType = PrimitiveType.TriangleStrip;
            m_DecalMesh.Visible = false;

            AddComponent(m_DecalMesh);

            base.Initialize();

            // emit the impact's burst of particles
            for (int i = 0; i < numImpactParticles; i++)
            {
                // Every particle starts at m_Position, which already includes the constructor's z
                // shift, and faces +Z.
                m_ParticleSystem.AddParticle(m_Position, Vector3.UnitZ);
            }
            m_OverrideModelDrawDeviceState = OverrideDevicestateBulletImpact;
        }

        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            // Initialize must already have run, because the decal mesh that receives the new
            // BasicEffect is created there.
            m_Model = Game.Content.Load<Model>("Model/G1Bullet");

            m_DecalTexture = Game.Content.Load<Texture2D>("Texture/BulletHole");
            m_DecalMesh.Effect = new BasicEffect(GraphicsDevice);

            base.LoadContent(GraphicsDevice);
        }

        public override void Update(DualGameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw3D(ref RenderSettings settings, ETechnique technique)
        {
            base.Draw3D(ref settings, technique);
        }

        private void OverrideDevicestateBulletImpact(GraphicsDevice device, bool isNearProjection)
        {
            // The z scale is 0.0001 for the near projection and 0.0101 for the far projection.
            float zOffset = 0.0001f;
            if (!isNearProjection)
            {
                zOffset += s_FarProjectionDepthOffset;
            }
            m_LocalScale = new Vector3(m_Diameter, m_Diameter, zOffset);

            device.BlendState = noColorWriteBS;
        }

        /// <summary>
        /// The decal follows the move, because SetupDecalEffect reads m_Position on every pass.
        /// </summary>
        public void MoveImpact(Vector3 movementDelta)
        {
            m_Position += movementDelta;
        }

        public void DrawDecal(ref RenderSettings settings, ETechnique technique)
        {
            m_DecalMesh.Draw3D(ref settings, technique);
        }

        private bool SetupDecalEffect(Effect effect, RenderSettings settings, ETechnique technique, int passNum)
        {
            BasicEffect basicEffect = (BasicEffect)effect;

            // Pass 0 uses the near projection and pass 1 uses the far projection. Only the far
            // pass is shifted by s_FarProjectionDepthOffset along z.
            bool isFarProjectionPass = (passNum == 1);
            Vector3 position = m_Position +
                (isFarProjectionPass ? new Vector3(0.0f, 0.0f, s_FarProjectionDepthOffset) : Vector3.Zero);

            SceneManager.SetNearFarViewport(settings.GraphicsDevice, isFarProjectionPass);

            basicEffect.TextureEnabled = true;
            basicEffect.Texture = m_DecalTexture;
            basicEffect.PreferPerPixelLighting = true;
            // The z scale of 1 has no effect on the flat quad; only x and y are scaled to the
            // diameter.
            basicEffect.World = Matrix.CreateScale(m_Diameter, m_Diameter, 1.0f) * Matrix.CreateTranslation(position);
            basicEffect.Projection = (passNum == 0) ? settings.ProjectionMatrixNear : settings.ProjectionMatrixFar;
            basicEffect.View = settings.ViewMatrix;
            basicEffect.DiffuseColor = new Vector3(0.1f, 1.0f, 0.1f);

            return true;            
        }

        private static void OverrideDecalEffect(Effect effect, EffectPass effectPass, RenderSettings settings)
        {
            // The decal tests depth but writes none, so it does not hide anything drawn after it.
            // Culling is off, so the quad shows from either side, and it blends with
            // non-premultiplied alpha.
            settings.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            settings.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            settings.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;    
            settings.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
        }
    }
}
