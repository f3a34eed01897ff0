/*
 * Extends a directional light with a 512 by 512 single-channel float render target and the view
 * and projection used to render shadow casters into it. SceneManager passes the current casters to
 * CreateLightViewProjectionMatrix and draws them into ShadowMapRT. It then stores the render
 * settings and the texture through the two setters, so the lit pass can find them on the light.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using System;

namespace BulletEngine
{
    public class SceneLightShadow : SceneLight
    {
        private const int shadowMapWidthHeight = 512;

        private RenderTarget2D m_ShadowMapRT;
        public RenderTarget2D ShadowMapRT {get { return m_ShadowMapRT; }}

        private SceneObject.RenderSettings  m_ShadowRenderSettings;
        public SceneObject.RenderSettings ShadowRenderSettings { get { return m_ShadowRenderSettings; } }

        private Texture2D m_ShadowMap;
        public Texture2D ShadowMap { get { return m_ShadowMap; } }


        public SceneLightShadow(SceneManager scene, Vector3 direction, Color color)
            : base(scene, ELightType.Directional, direction, color)
        {
        }

        /// <summary>
        /// PreserveContents keeps the target's contents when other render targets are set
        /// afterwards.
        /// </summary>
        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            //Create the shadow map
            m_ShadowMapRT = new RenderTarget2D(
                GraphicsDevice, 
                shadowMapWidthHeight, 
                shadowMapWidthHeight, 
                false,
                SurfaceFormat.Single, 
                DepthFormat.Depth24, 
                1, 
                RenderTargetUsage.PreserveContents);

            base.LoadContent(GraphicsDevice);
        }


        /// <summary>
        /// Fits an orthographic volume around all casters' bounding spheres, in a view that looks
        /// along Direction from the origin. SceneManager calls this only when there is at least one
        /// caster.
        /// </summary>
        public void CreateLightViewProjectionMatrix(List<SceneObject> shadowCasters, out Matrix lightView, out Matrix lightProjection)
        {
            //Make the light view looking directly at the direction we're facing
            Matrix lightViewMatrix = Matrix.CreateLookAt(Vector3.Zero, Direction, Vector3.Up);

            BoundingBox worldSpaceAABox = new BoundingBox();

            //Make a bounding box that encapsulates the shadow casters, in light view coordinates
            if (shadowCasters.Count > 0)
            {
                bool first = true;
                foreach (SceneObject obj in shadowCasters)
                {
                    // Only the center is moved into light space. A rotation does not change the
                    // radius, so a box around the moved sphere still encloses the object.
                    BoundingSphere sphere = new BoundingSphere(obj.BoundingSphere.Center, obj.BoundingSphere.Radius);
                    sphere.Center = Vector3.Transform(sphere.Center, lightViewMatrix);

                    BoundingBox box = BoundingBox.CreateFromSphere(sphere);

                    if (first)
                    {
                        worldSpaceAABox = box;
                        first = false;
                    }
                    else
                    {
                        worldSpaceAABox = BoundingBox.CreateMerged(worldSpaceAABox, box);
                    }
                }
            }

            //Derive the light position and projection extents from the bounding box
            Vector3 dimensions = worldSpaceAABox.Max - worldSpaceAABox.Min;
            Vector3 halfDimensions = dimensions * 0.5f;

            // The eye is placed at the box's x/y center on its minimum-z face, then transformed
            // back to world space. For example, a box from (-2,-1,-10) to (2,3,-4) gives the
            // light-space point (0,1,-10) and extents 4 by 4 by 6.
            Vector3 lightPosition = worldSpaceAABox.Min + halfDimensions;
            lightPosition.Z = worldSpaceAABox.Min.Z;
            lightPosition = Vector3.Transform(lightPosition, Matrix.Invert(lightViewMatrix));

            lightView = Matrix.CreateLookAt(lightPosition, lightPosition + this.Direction, Vector3.Up);
            // Near and far run from minus to plus the box depth, so the volume reaches one full
            // depth on each side of the eye.
            lightProjection = Matrix.CreateOrthographic(dimensions.X, dimensions.Y, -dimensions.Z, dimensions.Z);
        }

        public void SetShadowMapTexture(Texture2D shadowMap)
        {
            m_ShadowMap = shadowMap;
        }

        public void SetShadowRenderSettings(SceneObject.RenderSettings settings)
        {
            m_ShadowRenderSettings = settings;
        }
    }
}
