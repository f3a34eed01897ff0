/*
 * Defines the base of everything a SceneManager draws. An object registers with its scene when
 * constructed, and RemoveFromGame unregisters it before its content is unloaded. It carries a
 * transform, a bounding sphere, a shadow flag and a fixed draw order. Subclasses render themselves
 * in Draw3D, given a RenderSettings and the technique of the current pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    /// <summary>
    /// Draw orders of the render groups drawn after the opaque scene.
    /// </summary>
    public enum ERenderGroup
    {
        Translucent = 20,
    }

    /// <summary>
    /// An object of a scene: the SceneManager draws it, in draw order, while it is visible.
    /// </summary>
    public class SceneObject : GameObjectBase
    {
        public enum ETechnique
        {
            Unlit,
            CreateShadowMap,
            LightWithShadowMap,
        }

        public struct RenderSettings
        {
            public GraphicsDevice GraphicsDevice;
            public Vector3 CameraWorldPos;
            public Matrix ViewMatrix;
            public Matrix ProjectionMatrixNear;
            public Matrix ProjectionMatrixFar;
            public float DepthSliceDist;
            public SceneLight CurrentLight;

            public RenderSettings(RenderSettings other)
            {
                // Copies every field at once, so a pass can take a copy and change it without
                // touching the caller's settings.
                this = other;
            }
        }

        protected SceneManager m_SceneManager;
        protected Vector3 m_Position = Vector3.Zero;
        protected Vector3 m_LocalScale = Vector3.One;
        protected Matrix m_LocalRotation = Matrix.Identity;
        protected BoundingSphere m_BoundingSphere;
        protected bool m_CastShadow = false;
        /// <summary>
        /// Set once in the constructor; no setter exists.
        /// </summary>
        private int m_DrawOrder;

        public int DrawOrder { get { return m_DrawOrder; } }
        public Vector3 Position { get { return m_Position; } set { m_Position = value; } }
        public Vector3 LocalScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public BoundingSphere BoundingSphere { get { return m_BoundingSphere; } }
        public bool CastShadow { get { return m_CastShadow; } }

        public SceneObject(SceneManager scene, int drawOrder)
            : base(scene.Game)
        {
            m_SceneManager = scene;
            m_DrawOrder = drawOrder;
            // Registration happens in the constructor, so an object is in the scene before
            // Initialize or LoadContent runs.
            m_SceneManager.Add(this);
        }

        public override void RemoveFromGame()
        {
            m_SceneManager.Remove(this);
            base.RemoveFromGame();
        }

        public virtual void PreDraw3D(ref RenderSettings settings, ETechnique technique)
        {
        }

        public virtual void Draw3D(ref RenderSettings settings, ETechnique technique)
        {
        }
    }
}
