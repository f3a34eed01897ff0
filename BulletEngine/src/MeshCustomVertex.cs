/*
 * Draws a caller-supplied array of any vertex struct, indexed or not, with an effect whose setup
 * is delegated to callbacks. Assigning VertexData rebuilds a bounding sphere from each vertex's
 * Position field. Every Update rescales that sphere by the largest local scale axis and offsets it
 * by Position. Draw3D runs two setup rounds, and the setup callback decides for each round whether
 * to draw. In a round that draws, it applies every effect pass, runs the optional per-pass
 * callback and issues the draw call. It then draws children through the base class.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;

namespace BulletEngine
{
    public class MeshCustomVertex<VTX> : SceneObject where VTX : struct, IVertexType
    {
        public Microsoft.Xna.Framework.Graphics.Effect Effect { get; set; }
        public PrimitiveType PrimitiveType { private get; set; }

        private VTX[] m_VertexData;
        /// <summary>
        /// Assigning a new array rebuilds the local bounding sphere at once. Editing elements in
        /// place does not, so reassign the array after changing vertex positions.
        /// </summary>
        public VTX[] VertexData { private get { return m_VertexData; } set { m_VertexData = value; GenerateBoundingSphere();} }
        
        /// <summary>
        /// When null, vertices are drawn in array order. Otherwise the indices select the vertices,
        /// and the primitive count comes from the index count.
        /// </summary>
        public int[] IndexData { private get; set; }

        //Bounding sphere of the vertex cloud
        private BoundingSphere m_PointCloudBoundingSphere;

        //Used for setting up the draw loop for the vertex. Occurs before multipass rendering
        private Func<Effect, RenderSettings, ETechnique, int, bool> m_EffectDrawSetup;

        //Used for setting values within the effect that must change every pass (i.e. normal estimation)
        private Action<Effect, EffectPass, RenderSettings> m_EffectPassOverride;

        /// <summary>
        /// Draw3D calls effectDrawSetup without a null check, so it must be supplied.
        /// effectPassOverride may be null.
        /// </summary>
        public MeshCustomVertex(
            SceneManager scene,
            Func<Effect, RenderSettings, ETechnique, int, bool> effectDrawSetup,
            Action<Effect, EffectPass, RenderSettings> effectPassOverride,
            int drawOrderPriority)
            : base(scene, drawOrderPriority)
        {
            m_EffectDrawSetup = effectDrawSetup;
            m_EffectPassOverride = effectPassOverride;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            base.LoadContent(GraphicsDevice);
        }

        public override void Update(DualGameTime gameTime)
        {
            // Recomputed every frame so the sphere follows any scale or position change made since
            // the last update.
            UpdateBoundingSphere();

            base.Update(gameTime);
        }

        /// <summary>
        /// Converts an element count into a primitive count. For 5 elements, a LineStrip gives 4, a
        /// LineList 2, a TriangleStrip 3 and a TriangleList 1. Any other primitive type yields -1.
        /// </summary>
        private int CalcPrimCount(int vertCount)
        {
            switch (PrimitiveType)
            {
                case PrimitiveType.LineStrip:
                    return (vertCount - 1);
                case PrimitiveType.LineList:
                    return (vertCount / 2);
                case PrimitiveType.TriangleStrip:
                    return (vertCount - 2);
                case PrimitiveType.TriangleList:
                    return (vertCount / 3);
                default:
                    return -1;
            }
        }

        public override void Draw3D(ref RenderSettings settings, ETechnique technique)
        {
            if (m_VertexData != null && m_VertexData.Length > 0)
            {
                // The setup callback receives round 0 and then round 1 and returns false for a
                // round that should not draw. Effect must be set by then, because its current
                // technique is read.
                for (int pass = 0; pass < 2; pass++)
                {
                    if (this.m_EffectDrawSetup(Effect, settings, technique, pass))
                    { 
                        foreach (EffectPass p in Effect.CurrentTechnique.Passes)
                        {
                            //Apply effect pass
                            p.Apply();

                            //Execute pass override instructions, if any
                            if (this.m_EffectPassOverride != null)
                            {
                                // Runs after Apply, so values the callback sets on the effect land
                                // after that pass's state has been applied.
                                this.m_EffectPassOverride(Effect, p, settings);
                            }

                            //No index data
                            if (IndexData == null)
                            {
                                int primCount = CalcPrimCount(VertexData.Length);

                                settings.GraphicsDevice.DrawUserPrimitives(
                                    PrimitiveType,
                                    VertexData,
                                    0,
                                    primCount);
                            }
                            else //Index data
                            {
                                // For example, 6 indices with a TriangleList draw 2 triangles. The
                                // vertex count covers the whole array, so any index into it is
                                // valid.
                                int primCount = CalcPrimCount(IndexData.Length);

                                settings.GraphicsDevice.DrawUserIndexedPrimitives(
                                    PrimitiveType,
                                    VertexData, 0, VertexData.Length,
                                    IndexData, 0, primCount);
                            }
                        }
                    }
                }
            }

            //Draw Children
            base.Draw3D(ref settings, technique);
        }

        private void GenerateBoundingSphere()
        {
            //Use reflection to create a list of position vectors.
            Vector3[] vertexPosition = new Vector3[VertexData.Length];
            // VTX must have a public field named exactly Position of type Vector3. It is read by
            // reflection from each boxed vertex in the loop below.
            FieldInfo posInfo = typeof(VTX).GetField("Position");

            for (int i = 0; i < VertexData.Length; i++)
            {
                vertexPosition[i] = (posInfo.GetValue(VertexData[i]) as Vector3?).Value;
            }

            // This sphere stays in the vertices' own space. UpdateBoundingSphere copies it each
            // frame before scaling and moving the copy.
            m_PointCloudBoundingSphere = BoundingSphere.CreateFromPoints(vertexPosition);

            UpdateBoundingSphere();
        }

        /// <summary>
        /// Multiplies the radius by the largest axis scale, so the sphere still encloses the points
        /// under non-uniform scale. For example, radius 2 with scale (1,3,2) becomes 6. The center
        /// is then offset by Position.
        /// </summary>
        private void UpdateBoundingSphere()
        {
            m_BoundingSphere = m_PointCloudBoundingSphere;

            //Scale our radius with our local scale
            float greatestScale = Math.Max(m_LocalScale.X, (Math.Max(m_LocalScale.Y, m_LocalScale.Z)));
            m_BoundingSphere.Radius *= greatestScale;

            //Move bounding sphere
            m_BoundingSphere.Center += Position;
        }
    }
}
