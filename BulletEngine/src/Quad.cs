using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    /// <summary>
    /// A textured rectangle of four vertices drawn as two triangles.
    /// </summary>
    public struct Quad
    {
        public VertexPositionNormalTexture[] Vertices;
        public short[] Indexes;

        /// <summary>
        /// Builds a quad centred on origin, facing along normal, with up along its height.
        /// </summary>
        public Quad(Vector3 origin, Vector3 normal, Vector3 up, float width, float height)
        {
            Vector3 left = Vector3.Cross(normal, up);
            Vector3 halfUp = up * (height / 2);
            Vector3 halfLeft = left * (width / 2);

            Vertices = new VertexPositionNormalTexture[]
            {
                new VertexPositionNormalTexture(origin + halfLeft + halfUp, normal, new Vector2(0, 0)),
                new VertexPositionNormalTexture(origin - halfLeft + halfUp, normal, new Vector2(1, 0)),
                new VertexPositionNormalTexture(origin + halfLeft - halfUp, normal, new Vector2(0, 1)),
                new VertexPositionNormalTexture(origin - halfLeft - halfUp, normal, new Vector2(1, 1)),
            };
            Indexes = new short[] { 0, 1, 2, 2, 1, 3 };
        }
    }
}
