/*
 * Runs a particle emitter whose motion the particle effect computes from each particle's age. The
 * CPU only appends four vertices per particle, stamped with the emission time, and drops them once
 * they are too old. LoadContent reads the emitter settings from an XML file in the content root,
 * loads the effect and texture, and builds a fixed index buffer for MaxParticles quads. Update
 * advances the clock and trims expired particles from the front of the list. Draw3D hands the
 * clock and settings to the effect and draws every live quad twice, with the near and the far
 * projection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    /// <summary>
    /// Draws the live particles of one ParticleSettings as camera-facing quads through the
    /// particle effect, which moves, grows and fades each particle by its age.
    /// </summary>
    public class ParticleSystem : SceneObject
    {
        private string m_SettingsName;
        private ParticleSettings m_Settings;
        private Effect m_Effect;
        private Texture2D m_Texture;
        /// <summary>
        /// Four vertices per particle, oldest particle first, since particles are appended in
        /// emission order.
        /// </summary>
        private List<ParticleVertex> m_Vertices = new List<ParticleVertex>();
        private short[] m_Indices;
        /// <summary>
        /// Seconds of game time since the system began; each vertex's stored emission time is
        /// compared against it.
        /// </summary>
        private float m_CurrentTime;
        private Random m_Random = new Random();

        public ParticleSystem(SceneManager scene, string settingsName)
            : base(scene, (int)ERenderGroup.Translucent)
        {
            m_SettingsName = settingsName;
        }

        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            // LoadContent must run before AddParticle, Update or Draw3D, which all read
            // m_Settings.
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(Game.Content.RootDirectory, m_SettingsName + ".xml")))
            {
                m_Settings = (ParticleSettings)new XmlSerializer(typeof(ParticleSettings)).Deserialize(stream);
            }
            // Cloned so that setting this system's parameters does not change the shared instance
            // the content manager returns for this asset.
            m_Effect = Game.Content.Load<Effect>("Shader/Particle").Clone();
            m_Texture = Game.Content.Load<Texture2D>(m_Settings.TextureName);

            // Indices are shorts, so MaxParticles * 4 - 1 must fit in a short.
            m_Indices = new short[m_Settings.MaxParticles * 6];
            for (int i = 0; i < m_Settings.MaxParticles; i++)
            {
                short corner = (short)(i * 4);
                // Two triangles per quad; for particle 2 the corners are 8 to 11 and the indices
                // 8, 9, 10, 8, 10, 11.
                short[] quad = { corner, (short)(corner + 1), (short)(corner + 2), corner, (short)(corner + 2), (short)(corner + 3) };
                quad.CopyTo(m_Indices, i * 6);
            }
            base.LoadContent(GraphicsDevice);
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // A full system drops new particles rather than replacing old ones.
            if (m_Vertices.Count >= m_Settings.MaxParticles * 4)
                return;

            velocity *= m_Settings.EmitterVelocitySensitivity;

            float horizontalVelocity = MathHelper.Lerp(m_Settings.MinHorizontalVelocity, m_Settings.MaxHorizontalVelocity, (float)m_Random.NextDouble());
            double horizontalAngle = m_Random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(m_Settings.MinVerticalVelocity, m_Settings.MaxVerticalVelocity, (float)m_Random.NextDouble());

            // Each channel is drawn from 0 to 254, and the same value goes to all four corners of
            // the particle.
            Color random = new Color((byte)m_Random.Next(255), (byte)m_Random.Next(255), (byte)m_Random.Next(255), (byte)m_Random.Next(255));

            foreach (Point corner in new Point[] { new Point(-1, -1), new Point(1, -1), new Point(1, 1), new Point(-1, 1) })
            {
                ParticleVertex vertex = new ParticleVertex();
                vertex.Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(corner.X, corner.Y);
                vertex.Position = position;
                vertex.Velocity = velocity;
                vertex.Random = random;
                vertex.Time = m_CurrentTime;
                m_Vertices.Add(vertex);
            }
        }

        /// <summary>
        /// Ages the particles and retires those that have outlived their longest duration.
        /// </summary>
        public override void Update(DualGameTime gameTime)
        {
            m_CurrentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            float maxAge = (float)m_Settings.Duration.TotalSeconds * (1 + m_Settings.DurationRandomness);
            int expired = 0;
            // Particles are stored in emission order, so the scan stops at the first one still
            // alive, stepping four vertices per particle. Expired never exceeds the count because
            // both are multiples of four. Example: Duration 2 s with DurationRandomness 0.5 gives
            // maxAge 3 s.
            while (expired < m_Vertices.Count && m_CurrentTime - m_Vertices[expired].Time > maxAge)
                expired += 4;
            m_Vertices.RemoveRange(0, expired);

            base.Update(gameTime);
        }

        public override void Draw3D(ref RenderSettings settings, ETechnique technique)
        {
            if (technique != ETechnique.CreateShadowMap && m_Vertices.Count > 0)
            {
                GraphicsDevice device = settings.GraphicsDevice;
                EffectParameterCollection parameters = m_Effect.Parameters;
                parameters["View"].SetValue(settings.ViewMatrix);
                parameters["ViewportScale"].SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
                parameters["CurrentTime"].SetValue(m_CurrentTime);
                parameters["Duration"].SetValue((float)m_Settings.Duration.TotalSeconds);
                parameters["DurationRandomness"].SetValue(m_Settings.DurationRandomness);
                parameters["Gravity"].SetValue(m_Settings.Gravity);
                parameters["EndVelocity"].SetValue(m_Settings.EndVelocity);
                parameters["MinColor"].SetValue(m_Settings.MinColor.ToVector4());
                parameters["MaxColor"].SetValue(m_Settings.MaxColor.ToVector4());
                parameters["RotateSpeed"].SetValue(new Vector2(m_Settings.MinRotateSpeed, m_Settings.MaxRotateSpeed));
                parameters["StartSize"].SetValue(new Vector2(m_Settings.MinStartSize, m_Settings.MaxStartSize));
                parameters["EndSize"].SetValue(new Vector2(m_Settings.MinEndSize, m_Settings.MaxEndSize));
                parameters["Texture"].SetValue(m_Texture);

                device.BlendState = BlendState.NonPremultiplied;
                device.DepthStencilState = DepthStencilState.DepthRead;
                device.RasterizerState = RasterizerState.CullNone;

                // Copied once and used by both passes.
                ParticleVertex[] vertices = m_Vertices.ToArray();
                // Pass 0 uses the near projection and pass 1 the far one; SetNearFarViewport is
                // told which.
                for (int pass = 0; pass < 2; pass++)
                {
                    SceneManager.SetNearFarViewport(device, pass == 1);
                    parameters["Projection"].SetValue(pass == 0 ? settings.ProjectionMatrixNear : settings.ProjectionMatrixFar);
                    foreach (EffectPass effectPass in m_Effect.CurrentTechnique.Passes)
                    {
                        effectPass.Apply();
                        // Each quad of four vertices is two triangles, so the primitive count is
                        // half the vertex count.
                        device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length,
                            m_Indices, 0, vertices.Length / 2);
                    }
                }
            }

            base.Draw3D(ref settings, technique);
        }
    }
}
