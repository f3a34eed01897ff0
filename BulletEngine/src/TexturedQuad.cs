/*
 * Draws one textured quad with a BasicEffect set up for default three-light, per-pixel lighting.
 * The effect is created once with the texture. Each Draw sets the camera matrices, World, the
 * emissive and diffuse colors and fixed ambient and specular values, then issues one indexed draw
 * per effect pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    public class TexturedQuad
    {
        private BasicEffect m_Effect;
        public Quad Quad;
        public Matrix World;

        public TexturedQuad(GraphicsDevice device, Texture2D texture, Quad quad)
        {
            Quad = quad;
            World = Matrix.Identity;

            m_Effect = new BasicEffect(device);
            m_Effect.EnableDefaultLighting();
            m_Effect.PreferPerPixelLighting = true;

            m_Effect.World = Matrix.Identity;

            m_Effect.TextureEnabled = true;

            m_Effect.Texture = texture;
        }

        public Texture2D GetTexture()
        {
            return m_Effect.Texture;
        }

        /// <summary>
        /// Uses a white diffuse color, so the lit texture is not tinted.
        /// </summary>
        public void Draw(GraphicsDevice device, Matrix View, Matrix Projection, Color Emissive)
        {
            Draw(device, View, Projection, Emissive, Color.White);
        }

        public void Draw(GraphicsDevice device, Matrix View, Matrix Projection, Color Emissive, Color Diffuse)
        {
            m_Effect.View = View;
            m_Effect.Projection = Projection;
            m_Effect.World = World;

            m_Effect.EmissiveColor = Emissive.ToVector3();

            // These ambient and specular values replace any set elsewhere on every call.
            m_Effect.AmbientLightColor = new Vector3(0.05f, 0.1f, 0.15f);
            m_Effect.DiffuseColor = Diffuse.ToVector3();
            m_Effect.SpecularColor = new Vector3(0.5f, 0.5f, 0.5f);
            m_Effect.DirectionalLight0.Enabled = true;
            m_Effect.DirectionalLight1.Enabled = true;
            m_Effect.DirectionalLight2.Enabled = true;


            foreach (EffectPass pass in m_Effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Expects the quad to supply 4 vertices and 6 indices, which form 2 triangles in a
                // TriangleList.
                device.DrawUserIndexedPrimitives(
                        PrimitiveType.TriangleList, Quad.Vertices, 0, 4,
                        Quad.Indexes, 0, 2);
            }
        }
    }
}
