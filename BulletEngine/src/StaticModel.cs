using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    /// <summary>
    /// A scene model that is loaded by name and does nothing but stand there.
    /// </summary>
    public class StaticModel : SceneModelObject
    {
        private string m_ModelName;

        public StaticModel(SceneManager scene, string modelName, int drawOrder)
            : base(scene, drawOrder)
        {
            m_ModelName = modelName;
        }

        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            m_Model = Game.Content.Load<Model>(m_ModelName);
            base.LoadContent(GraphicsDevice);
        }
    }
}
