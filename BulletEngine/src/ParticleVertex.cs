/*
 * Describes one corner of a particle quad and its byte layout on the GPU.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BulletEngine
{
    internal struct ParticleVertex : IVertexType
    {
        public Microsoft.Xna.Framework.Graphics.PackedVector.Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// The offsets follow the field order: Corner (Short2, 4 bytes) at 0, Position at 4,
        /// Velocity at 16, Color (4 bytes) at 28 and Time at 32. Together they give the 36 in
        /// SizeInBytes. Velocity is bound as Normal and Time as a TextureCoordinate, so the shader
        /// reads them under those semantics.
        /// </summary>
        public static readonly VertexDeclaration vertexDeclaration =
                    new VertexDeclaration
                    (
                        new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
                        new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
                        new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                        new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                        new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
                    );

        VertexDeclaration IVertexType.VertexDeclaration { get { return vertexDeclaration; } }

        public const int SizeInBytes = 36;
    }
}
