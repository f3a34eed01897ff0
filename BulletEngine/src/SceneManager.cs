/*
 * Keeps the scene's drawable objects sorted by draw order and its lights in a separate list, and
 * renders them for a camera or into a cube map. DrawScene builds one set of render settings. With
 * lights, it first renders shadow casters into each shadow light's map when asked, then draws
 * every visible object once per light. With no lights, it draws once unlit. Depth is split at
 * DepthSliceDist into a near and a far projection, and SetNearFarViewport maps each to half of the
 * depth range. Viewports and render targets changed while drawing are put back before returning.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace BulletEngine
{
    public class SceneManager
    {
        /// <summary>
        /// The near projection ends and the far one starts at this distance. It is also copied into
        /// the render settings handed to objects.
        /// </summary>
        private static float DepthSliceDist = 10.0f;
        private List<SceneObject> m_ObjectList = new List<SceneObject>();
        private List<SceneLight> m_LightList = new List<SceneLight>();
        public readonly GameBase Game;

        /// <summary>
        /// Scratch list that is cleared and refilled for each shadow light instead of allocating a
        /// new list per map.
        /// </summary>
        private List<SceneObject> tempShadowCasters = new List<SceneObject>();

        public SceneManager(GameBase game)
        {
            Game = game;
        }

        /// <summary>
        /// Lights go to their own list and are never drawn as objects. Any other object is inserted
        /// before the first one with an equal or greater DrawOrder. For example, adding a 3 to
        /// orders [1,3,3,5] inserts it at index 1, ahead of the existing 3s.
        /// </summary>
        public void Add(SceneObject obj)
        {
            if (obj is SceneLight)
            {
                m_LightList.Add(obj as SceneLight);
            }
            else
            {
                //insert objects based on draworder
                int index = 0;
                foreach (SceneObject o in m_ObjectList)
                {
                    if (obj.DrawOrder <= o.DrawOrder)
                    {
                        break;
                    }
                    index++;
                }
                m_ObjectList.Insert(index, obj);
            }
        }

        public void Remove(SceneObject obj)
        {
            if (obj is SceneLight)
            {
                m_LightList.Remove(obj as SceneLight);
            }
            else
            {
                m_ObjectList.Remove(obj);
            }
        }

        /// <summary>
        /// Keeps the current viewport's position and size. The near slice uses depth 0 to 0.5 and
        /// the far slice 0.5 to 1, so anything drawn in the near slice ends up in front of anything
        /// in the far slice.
        /// </summary>
        public static void SetNearFarViewport(GraphicsDevice device, bool far)
        {
            float minDepth = 0.0f;
            float maxDepth = 1.0f;

            if (far)
            {
                minDepth = .5f;
            }
            else
            {
                maxDepth = .5f;
            }

            device.Viewport = new Viewport()
                {
                    X = device.Viewport.X,
                    Y = device.Viewport.Y,
                    Width = device.Viewport.Width,
                    Height = device.Viewport.Height,
                    MinDepth = minDepth,
                    MaxDepth = maxDepth,
                };
        }

        public static void CreateProjectionMatrices(
            float FOV, 
            float aspectRatio,
            float near,
            float far, 
            out Matrix projNear, 
            out Matrix projFar)
        {
            //Create two projection matrices
            projNear = Matrix.CreatePerspectiveFieldOfView(FOV, aspectRatio, near, DepthSliceDist);
            // The far plane is at least one unit past the slice. A far value of 5 still gives a
            // far projection from 10 to 11.
            projFar = Matrix.CreatePerspectiveFieldOfView(FOV, aspectRatio, DepthSliceDist, Math.Max(far, DepthSliceDist +1));
        }

        public void DrawScene(
            Matrix View,
            Matrix ProjNear, Matrix ProjFar,
            Vector3 CameraWorldPos, Viewport viewport, GraphicsDevice GraphicsDevice, bool GenerateShadows)
        {
            Viewport originalViewport = GraphicsDevice.Viewport;

			/**
             * The SceneManager remembers the viewport that was set on entry
             * and sets it back when it finishes, so later rendering to the
             * back buffer is not affected by the viewport changes made here.
             * */

            //Create render settings from baseline values for objects
            SceneObject.RenderSettings baseSettings = new SceneObject.RenderSettings();
            baseSettings.GraphicsDevice = GraphicsDevice;
            // This changes the device viewport itself, not only the settings. The viewport saved
            // above is restored at the end.
            baseSettings.GraphicsDevice.Viewport = viewport;
            baseSettings.CameraWorldPos = CameraWorldPos;
            baseSettings.ViewMatrix = View;
            baseSettings.ProjectionMatrixNear = ProjNear;
            baseSettings.ProjectionMatrixFar = ProjFar;
            baseSettings.DepthSliceDist = DepthSliceDist;

            if (m_LightList.Count > 0)
            {
                //Generate shadow maps
                if (GenerateShadows)
                {
                    // Shadow maps are rendered before the lit pass, so each shadow light already
                    // holds this frame's map and settings when it is drawn.
                    DrawIntoShadowMaps(ref baseSettings);
                }

                //Draw normally
                DrawWithShadowMaps(ref baseSettings);
            }
            else //No lights at all, draw unlit
            {
                // The Unlit technique is used only when the scene has no lights at all.
                DrawObjectsWithSettings(m_ObjectList, ref baseSettings, SceneObject.ETechnique.Unlit);
            }

            GraphicsDevice.Viewport = originalViewport;
        }

        public void DrawCubemapScene(
            RenderTargetCube Target,
            Vector3 CameraWorldPos,
            float nearPlane,
            GraphicsDevice GraphicsDevice)
        {
            Viewport originalViewport = GraphicsDevice.Viewport;

            //generate our projection matrices from our near plane
            Matrix projNear;
            Matrix projFar;
            // Each cube face needs a 90-degree field of view and a square aspect. The far plane is
            // 100000 times the near plane, so a near plane of 0.1 gives a far plane of 10000.
            CreateProjectionMatrices(MathHelper.PiOver2, 1.0f, nearPlane, nearPlane * 100000.0f, out projNear, out projFar);

            //Capture the scene from all cubemap faces
            foreach (CubeMapFace cmf in new CubeMapFace[] {CubeMapFace.PositiveX, CubeMapFace.NegativeX,
                                         CubeMapFace.PositiveY, CubeMapFace.NegativeY,
                                         CubeMapFace.PositiveZ, CubeMapFace.NegativeZ})
            {
                Vector3 reference = new Vector3(0, 0, 0);
                Vector3 up = new Vector3(0, 0, 0);

                // The X and Z faces look along the opposite world axis (PositiveX uses Left,
                // PositiveZ uses Backward), while the Y faces look along their own axis. The Y
                // faces use Forward and Backward as up, because Up would be parallel to their view
                // direction.
                switch (cmf)
                {
                    case CubeMapFace.PositiveX:
                        reference = Vector3.Left; 
                        up = Vector3.Up;
                        break;
                    case CubeMapFace.NegativeX:
                        reference = Vector3.Right;
                        up = Vector3.Up;
                        break;
                    case CubeMapFace.PositiveY:
                        reference = Vector3.Up;
                        up = Vector3.Forward;
                        break;
                    case CubeMapFace.NegativeY:
                        reference = Vector3.Down;
                        up = Vector3.Backward;
                        break;
                    case CubeMapFace.PositiveZ:
                        reference = Vector3.Backward; 
                        up = Vector3.Up;
                        break;
                    case CubeMapFace.NegativeZ:
                        reference = Vector3.Forward;
                        up = Vector3.Up;
                        break;
                }

                Matrix View = Matrix.CreateLookAt(CameraWorldPos, CameraWorldPos + reference, up);

                Viewport CubemapSideViewport = new Viewport()
                {
                    X = 0,
                    Y = 0,
                    Width = Target.Size,
                    Height = Target.Size,
                    MinDepth = 0,
                    MaxDepth = 1
                };

                GraphicsDevice.SetRenderTarget(Target, cmf);
                // Only depth is cleared, so the color argument has no effect. Shadow maps are not
                // regenerated for each face.
                GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);
                DrawScene(View, projNear, projFar, CameraWorldPos, CubemapSideViewport, GraphicsDevice, false);
            }

            // Unbinding the cube target returns drawing to the back buffer.
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Viewport = originalViewport;
        }

        private void DrawIntoShadowMaps(ref SceneObject.RenderSettings baseSettings)
        {
            foreach (SceneLight light in m_LightList)
            {
                if (light is SceneLightShadow)
                {
                    CreateShadowMap(light as SceneLightShadow, ref baseSettings);
                }
            }
        }

        /// <summary>
        /// Saves the caller's targets and viewport and clears the map to white at full depth. It
        /// draws only objects flagged CastShadow, using the light's orthographic view, then
        /// restores the targets and viewport. With no casters, the light gets settings whose
        /// CurrentLight is null, and the map holds only the white clear.
        /// </summary>
        private void CreateShadowMap(SceneLightShadow light, ref SceneObject.RenderSettings baseSettings)
        {
            RenderTargetBinding[] callerTargets = baseSettings.GraphicsDevice.GetRenderTargets();
            Viewport callerViewport = baseSettings.GraphicsDevice.Viewport;
            baseSettings.GraphicsDevice.SetRenderTarget(light.ShadowMapRT);
            baseSettings.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);
            
            tempShadowCasters.Clear();
            //Find all objects that can cast shadow
            foreach (SceneObject obj in m_ObjectList)
            {
                if (obj.CastShadow)
                {
                    tempShadowCasters.Add(obj);
                }
            }

            if (tempShadowCasters.Count > 0)
            {
                //Create light view projection matrix
                Matrix lightView, lightProjection;
                light.CreateLightViewProjectionMatrix(tempShadowCasters, out lightView, out lightProjection);

                //Create shadow render settings and draw the scene into the shadow map.
                SceneObject.RenderSettings shadowSettings = new SceneObject.RenderSettings();
                shadowSettings.GraphicsDevice = baseSettings.GraphicsDevice;
                shadowSettings.ViewMatrix = lightView;
                // Both projection slots get the single light projection, because the shadow pass
                // has no near/far split.
                shadowSettings.ProjectionMatrixNear = lightProjection;
                shadowSettings.ProjectionMatrixFar = lightProjection;
                shadowSettings.DepthSliceDist = 0;
                shadowSettings.CurrentLight = light;

                light.SetShadowRenderSettings(shadowSettings);

                DrawObjectsWithSettings(tempShadowCasters, ref shadowSettings, SceneObject.ETechnique.CreateShadowMap);
            }
            else
            {
                SceneObject.RenderSettings passSettings = new SceneObject.RenderSettings();
                passSettings.CurrentLight = null;

                light.SetShadowRenderSettings(passSettings);
            }

            tempShadowCasters.Clear();

            baseSettings.GraphicsDevice.SetRenderTargets(callerTargets);
            baseSettings.GraphicsDevice.Viewport = callerViewport;

            // The map is stored as the light's texture only after it has been unbound, including
            // when it was only cleared.
            light.SetShadowMapTexture(light.ShadowMapRT);
        }

        private void DrawWithShadowMaps(ref SceneObject.RenderSettings baseSettings)
        {
            // One copy of the base settings is reused for every light, with only CurrentLight
            // changed. Each visible object is therefore drawn once per light with the
            // LightWithShadowMap technique.
            SceneObject.RenderSettings passSettings = new SceneObject.RenderSettings(baseSettings);
            
            foreach(SceneLight light in m_LightList)
            {
                passSettings.CurrentLight = light;
                DrawObjectsWithSettings(m_ObjectList, ref passSettings, SceneObject.ETechnique.LightWithShadowMap);
            }
        }

        /// <summary>
        /// PreDraw3D runs for every visible object before any Draw3D, so preparation such as
        /// particle updates is finished before drawing starts. Invisible objects are skipped in
        /// both loops.
        /// </summary>
        private void DrawObjectsWithSettings(List<SceneObject> objects, 
            ref SceneObject.RenderSettings settings, 
            SceneObject.ETechnique technique)
        {
            //Pre-draw all objects - Particles need to update
            foreach (SceneObject obj in objects)
            {
                if(obj.Visible)
                    obj.PreDraw3D(ref settings, technique);
            }

            //Draw all objects
            foreach (SceneObject obj in objects)
            {
                if(obj.Visible)
                    obj.Draw3D(ref settings, technique);
            }
        }
    }
}
