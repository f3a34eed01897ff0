using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace BulletEngine
{
    public class DrawModelEffect : Effect, IEffectMatrices
    {
        #region Constant Effect Parameters
        // Parameter handles
        private EffectParameter m_World;
        private EffectParameter m_WorldInvTrans;
        private EffectParameter m_View;
        private EffectParameter m_Projection;
        private EffectParameter m_CameraWorldPos;
        private EffectParameter m_DiffuseColor;
        private EffectParameter m_DiffuseTexture;
        private EffectParameter m_LightDirection;
        private EffectParameter m_ShadowMapTexture;
        #endregion

        #region Initialization
        public DrawModelEffect(Effect baseEffect)
            : base(baseEffect)
        {
            // Get handles to our parameters
            m_World = Parameters["World"];
            m_WorldInvTrans = Parameters["WorldInvTrans"];
            m_View = Parameters["View"];
            m_Projection = Parameters["Projection"];
            m_CameraWorldPos = Parameters["CameraWorldPos"];
            m_DiffuseColor = Parameters["DiffuseColor"];
            m_DiffuseTexture = Parameters["DiffuseTexture"];
            m_LightDirection = Parameters["LightDirection"];
            m_ShadowMapTexture = Parameters["ShadowMapTexture"];

        }
        #endregion Initialization

        #region Effect Parameters

        /// <summary>
        /// Modifies the submit world matrix, and updates the inverse transpose world of this object.
        /// </summary>
        public Matrix World
        {
            // Updates the World*InvTrans matrices when we update the world matrix.
            get { return m_World.GetValueMatrix(); }
            set
            {
                m_World.SetValue(value);
                Matrix rot = value;
                rot.Translation = Vector3.Zero;
                m_WorldInvTrans.SetValue(Matrix.Transpose(Matrix.Invert(rot)));
            }
        }

        /// <summary>
        /// Gets the Inverse Transpose World Matrix
        /// </summary>
        public Matrix WorldInvTrans
        {
            get
            {
                return m_WorldInvTrans.GetValueMatrix();
            }
        }

        /// <summary>
        /// Modifies the submit view matrix
        /// </summary>
        public Matrix View
        {
            get { return m_View.GetValueMatrix(); }
            set { m_View.SetValue(value); }
        }
        /// <summary>
        /// Modifies the submit projection matrix
        /// </summary>
        public Matrix Projection
        {
            get { return m_Projection.GetValueMatrix(); }
            set { m_Projection.SetValue(value); }
        }

        /// <summary>
        /// Modifies the submit camera position without having to remember each component and do math with them
        /// </summary>
        public Vector3 CameraWorldPos
        {
            get { return m_CameraWorldPos.GetValueVector3(); }
            set { m_CameraWorldPos.SetValue(value); }
        }

        /// <summary>
        /// Modifies the diffuse color without having to remember each component and do math with them
        /// </summary>
        public Color DiffuseColor
        {
            get { return new Color(m_DiffuseColor.GetValueVector4()); }
            set { m_DiffuseColor.SetValue(value.ToVector4()); }
        }
           

        /// <summary>
        /// Modifies the submit texture to use when shading models at full color or when monochromatic
        /// </summary>
        public Texture2D DiffuseTexture
        {
            get { return m_DiffuseTexture.GetValueTexture2D(); }
            set { m_DiffuseTexture.SetValue(value); }
        }

        /// <summary>
        /// Modifies the submit vector to light models using Diffuse light
        /// </summary>
        public Vector3 LightDirection
        {
            get { return m_LightDirection.GetValueVector3(); }
            set { m_LightDirection.SetValue(value); }
        }

        /// <summary>
        /// Modifies the submit shadow map texture
        /// </summary>
        public Texture2D ShadowMapTexture
        {
            get { return m_ShadowMapTexture.GetValueTexture2D(); }
            set { m_ShadowMapTexture.SetValue(value); }
        }

        #endregion

    }
}
