using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    public class SceneSkybox : SceneObject
    {
        // Public members
        public TextureCube Texture { get { return m_Texture; } set { m_Texture = value; } }


        // Automatic member variables
        private Effect              m_Effect;
        private VertexPosition[]    m_Vertices;
        private short[]             m_Indices;
        private string              m_TextureName;


        // Custom member data
        private TextureCube         m_Texture;

        // Rotation adjustment
        private Matrix              m_RotationOffsetMatrix;
        

        #region Object Construction
        public SceneSkybox(SceneManager sceneManager, string textureName, float rotationOffsetRadians)
            : base(sceneManager, 15)
        {
            // Store arguments
            m_TextureName = textureName;
            m_RotationOffsetMatrix = Matrix.CreateRotationY(rotationOffsetRadians);

        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            base.LoadContent(GraphicsDevice);

            // Load common resource
            m_Effect = Game.Content.Load<Effect>("Shader/Skybox");
            m_Texture = Game.Content.Load<TextureCube>(m_TextureName);

            

            // Define the dimensions of our cube
            m_Vertices = new VertexPosition[8]
            {
                new VertexPosition(new Vector3(-1, -1, -1)),
                new VertexPosition(new Vector3(-1, -1, 1)),
                new VertexPosition(new Vector3(-1, 1, -1)),
                new VertexPosition(new Vector3(-1, 1, +1)),
                new VertexPosition(new Vector3(1, -1, -1)),
                new VertexPosition(new Vector3(1, -1, 1)),
                new VertexPosition(new Vector3(1, 1, -1)),
                new VertexPosition(new Vector3(1, 1, 1))
            };

            m_Indices = new short[]
            {
                // Front
                0, 1, 2,
                2, 1, 3,
                
                // Right
                1, 5, 3,
                3, 5, 7,
                
                // Back
                5, 4, 7,
                7, 4, 6,
                
                // Left
                4, 0, 6,
                6, 0, 2,
                
                // Top
                3, 7, 2,
                2, 7, 6,
                
                // Bottom
                0, 4, 1,
                1, 4, 5
            };
        }
        protected override void UnloadContent()
        {
            // Release our loaded acess to this texture cube, the textureCube will be unloaded by
            // content manager automatically when it goes out of scope
            m_Texture = null;

            // Release internal
            base.UnloadContent();
        }
        #endregion Object Construction

        #region Object Update
        public override void Update(DualGameTime gameTime)
        {
            


            base.Update(gameTime);
        }
        #endregion Object Update

        public override void Draw3D(ref SceneObject.RenderSettings settings, SceneObject.ETechnique technique)
        {
            // Store away the projeciton, slide the camera into a fixed position, effectively eliminating
            // the effects of translation, we only want rotation motionms

            // Easily force rotation from the skybox without having any crazy math the user has to do!
            m_Effect.Parameters["ViewMatrix"].SetValue(m_RotationOffsetMatrix * settings.ViewMatrix);

            m_Effect.Parameters["ProjectionMatrix"].SetValue(settings.ProjectionMatrixFar);
            
            m_Effect.Parameters["SkyboxTexture"].SetValue(m_Texture);


            settings.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            settings.GraphicsDevice.BlendState = BlendState.Opaque;

            // Disable writing to the depth buffer, making sure we always render the skybox infinitely far away
            settings.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            // Setup the texture sampling
            settings.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                
            foreach(EffectPass pass in this.m_Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // 12 triangles * 3 vertex = 36
                settings.GraphicsDevice.DrawUserIndexedPrimitives<VertexPosition>(PrimitiveType.TriangleList,
                    m_Vertices,
                    0,
                    m_Vertices.Length, // The cube only has 8 vertex ever.
                    m_Indices,
                    0,
                    m_Indices.Length / 3);
            }

            // Base draw method
            base.Draw3D(ref settings, technique);
        }

    }
}
