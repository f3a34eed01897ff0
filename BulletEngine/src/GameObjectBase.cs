/*
 * Runs a tree of game objects: each object passes Initialize, Update and Draw down to its
 * components, updating only the Enabled ones and drawing only the Visible ones. Initialize
 * prepares the components before the object itself and then loads its content. A flag makes that
 * content load once, until RemoveFromGame unloads it and clears the flag so a later Initialize
 * loads it again. The component list is copied before each walk, so a component may add or remove
 * components of its parent mid-walk; such changes take effect from the next walk.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    /// <summary>
    /// An object of the game that owns components: it initializes, updates and draws them, and
    /// loads its own content once, after its components are initialized.
    /// </summary>
    public class GameObjectBase
    {
        public readonly GameBase Game;
        public bool Enabled { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Components in the order added; each walk visits them in that order.
        /// </summary>
        private List<GameObjectBase> m_Components = new List<GameObjectBase>();
        /// <summary>
        /// Set by the first Initialize; from then on AddComponent initializes new components
        /// itself.
        /// </summary>
        private bool m_Initialized;
        private bool m_ContentLoaded;

        public GameObjectBase(GameBase game)
        {
            Game = game;
            Enabled = true;
            Visible = true;
        }

        /// <summary>
        /// A component added to an object that is already initialized is initialized at once.
        /// </summary>
        public void AddComponent(GameObjectBase component)
        {
            m_Components.Add(component);
            if (m_Initialized)
                component.Initialize();
        }

        public void RemoveComponent(GameObjectBase component)
        {
            m_Components.Remove(component);
        }

        public virtual void Initialize()
        {
            foreach (GameObjectBase component in m_Components.ToArray())
                component.Initialize();
            m_Initialized = true;

            if (!m_ContentLoaded)
            {
                m_ContentLoaded = true;
                // Runs after every component is initialized, so LoadContent may rely on them.
                LoadContent(Game.GraphicsDevice);
            }
        }

        protected virtual void LoadContent(GraphicsDevice GraphicsDevice)
        {
        }

        protected virtual void UnloadContent()
        {
        }

        public virtual void Update(DualGameTime gameTime)
        {
            foreach (GameObjectBase component in m_Components.ToArray())
            {
                if (component.Enabled)
                    component.Update(gameTime);
            }
        }

        public virtual void Draw(DualGameTime gameTime, GraphicsDevice GraphicsDevice)
        {
            foreach (GameObjectBase component in m_Components.ToArray())
            {
                if (component.Visible)
                    component.Draw(gameTime, GraphicsDevice);
            }
        }

        public virtual void RemoveFromGame()
        {
            if (m_ContentLoaded)
            {
                m_ContentLoaded = false;
                UnloadContent();
            }
        }
    }
}
