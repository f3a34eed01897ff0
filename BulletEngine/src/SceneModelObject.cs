/*
 * Draws a loaded model as a scene object through its own shader. LoadContent swaps every
 * BasicEffect part for a DrawModelEffect that keeps the part's texture, diffuse colour and alpha;
 * a subclass must assign m_Model before calling it. Update moves the bounding sphere to the
 * position. Draw3D renders the model in two passes, near projection then far, setting each
 * DrawModelEffect's technique, transforms, camera and light before drawing the meshes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    /// <summary>
    /// A scene object that draws m_Model through DrawModelEffect, once with the near and once
    /// with the far projection.
    /// </summary>
    public class SceneModelObject : SceneObject
    {
        protected Model m_Model;

        /// <summary>
        /// Called before each pass with the device and whether the pass uses the near projection.
        /// </summary>
        protected Action<GraphicsDevice, bool> m_OverrideModelDrawDeviceState;

        public SceneModelObject(SceneManager scene, int drawOrder)
            : base(scene, drawOrder)
        {
        }

        public SceneModelObject(SceneManager scene, ERenderGroup renderGroup)
            : base(scene, (int)renderGroup)
        {
        }

        /// <summary>
        /// Replaces the model's BasicEffects by DrawModelEffects, keeping each part's texture.
        /// </summary>
        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            base.LoadContent(GraphicsDevice);

            foreach (ModelMesh mesh in m_Model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    BasicEffect basicEffect = part.Effect as BasicEffect;
                    if (basicEffect != null)
                    {
                        DrawModelEffect effect = new DrawModelEffect(Game.Content.Load<Effect>("Shader/DrawModel"));
                        effect.DiffuseTexture = basicEffect.Texture;
                        // The BasicEffect keeps colour and alpha apart; here they are joined into
                        // one RGBA colour.
                        effect.DiffuseColor = new Color(new Vector4(basicEffect.DiffuseColor, basicEffect.Alpha));
                        part.Effect = effect;
                    }
                }
            }
        }

        public override void Update(DualGameTime gameTime)
        {
            // Only the centre follows the position; the radius is left as set elsewhere.
            m_BoundingSphere.Center = m_Position;
            base.Update(gameTime);
        }

        public override void Draw3D(ref RenderSettings settings, ETechnique technique)
        {
            Matrix[] boneTransforms = new Matrix[m_Model.Bones.Count];
            // Absolute bone transforms place each mesh relative to the model's root.
            m_Model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            for (int pass = 0; pass < 2; pass++)
            {
                bool isNearProjection = (pass == 0);
                SceneManager.SetNearFarViewport(settings.GraphicsDevice, !isNearProjection);
                // Device state is reset each pass before the hook runs, so the hook's changes hold
                // for that pass only.
                settings.GraphicsDevice.BlendState = BlendState.Opaque;
                settings.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                if (m_OverrideModelDrawDeviceState != null)
                    m_OverrideModelDrawDeviceState(settings.GraphicsDevice, isNearProjection);

                // Scale, then rotation, then translation, since XNA matrices transform row vectors
                // multiplied from the left.
                Matrix world = Matrix.CreateScale(m_LocalScale) * m_LocalRotation * Matrix.CreateTranslation(m_Position);
                foreach (ModelMesh mesh in m_Model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        DrawModelEffect modelEffect = effect as DrawModelEffect;
                        if (modelEffect == null)
                            continue;
                        // Selects the technique named after the enum value, so the shader needs
                        // techniques called Unlit, CreateShadowMap and LightWithShadowMap.
                        modelEffect.CurrentTechnique = modelEffect.Techniques[technique.ToString()];
                        modelEffect.World = boneTransforms[mesh.ParentBone.Index] * world;
                        modelEffect.View = settings.ViewMatrix;
                        modelEffect.Projection = isNearProjection ? settings.ProjectionMatrixNear : settings.ProjectionMatrixFar;
                        modelEffect.CameraWorldPos = settings.CameraWorldPos;
                        // Without a light, the effect keeps the direction it had from an earlier
                        // draw.
                        if (settings.CurrentLight != null)
                            modelEffect.LightDirection = settings.CurrentLight.Direction;
                    }
                    mesh.Draw();
                }
            }

            base.Draw3D(ref settings, technique);
        }
    }
}
