/*
 * Holds the type, direction and color of a light, all fixed at construction. SceneManager keeps
 * lights in their own list rather than drawing them as objects, and draws every visible object
 * once per light.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BulletEngine
{
    public class SceneLight : SceneObject
    {
        public enum ELightType
        {
            Directional,
            Point,
            Spot,
        }

        private ELightType m_LightType;
        public ELightType LightType { get { return m_LightType; } }

        private Vector3 m_Direction;
        public Vector3 Direction { get { return m_Direction; } }

        private Color m_Color;
        public Color Color { get { return m_Color; } }

        /// <summary>
        /// Every light is created with draw order 0.
        /// </summary>
        public SceneLight(SceneManager scene, ELightType lightType, Vector3 direction, Color color)
            : base(scene, 0)
        {
            m_LightType = lightType;
            m_Direction = direction;
            m_Color = color;
        }
    }
}
