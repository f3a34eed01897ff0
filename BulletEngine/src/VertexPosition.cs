using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    /// <summary>
    /// A vertex only has the position data and nothing else. Useful for drawing full screen quads
    /// </summary>
    public struct VertexPosition : IVertexType
    {
        public static readonly VertexDeclaration vertexDeclaration = new VertexDeclaration(new VertexElement[]{
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0)});
        VertexDeclaration IVertexType.VertexDeclaration { get { return vertexDeclaration; } }
        private Vector3 vertexPosition;
        
        public static int SizeInBytes { get { return 3 * sizeof(float); } }

        public VertexPosition(Vector3 pos) { this.vertexPosition = pos; }
        public Vector3 Position { get { return vertexPosition; } }
    }
}
