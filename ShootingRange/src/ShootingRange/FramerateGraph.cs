/*
 * Records each frame's elapsed seconds in a 100-value line graph and draws that graph beside a
 * text readout of frames per second and the minimum and maximum frame time. Update feeds the graph
 * and Draw reads its statistics, so LoadContent must run before either to create the graph and
 * sprite batch.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using GameStateManagement;
using BulletEngine;
#endregion

namespace ShootingRange {
    public class FramerateGraph : GameObjectBase {

        SpriteBatch m_SpriteBatch;
        LineGraph m_Graph;

        public FramerateGraph() : base(GameShell.GetTheGame()) {
        }
        public override void Initialize() {
            base.Initialize();
        }
        protected override void LoadContent(GraphicsDevice device) {
            m_SpriteBatch = new SpriteBatch(device);
            m_Graph = new LineGraph(100, device);
            base.LoadContent(device);
        }
        public override void Update(DualGameTime gameTime) {

            // Real elapsed time is sampled, so the graph tracks actual frame duration.
            float elapsed = (float)gameTime.ElapsedRealTime.TotalSeconds;

            m_Graph.AddValue(elapsed);

            base.Update(gameTime);
        }

        public override void Draw(DualGameTime gameTime, GraphicsDevice device) {
            float max, min, mean;
            m_Graph.GetMinMaxMean(out min, out max, out mean);

            // The rate comes from the mean frame time; a mean of 0.0167 seconds gives about 60
            // fps.
            float framerateCurrent = 1.0f / mean;

            m_SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            GameShell.DrawText(String.Format("{0:F} fps \n{1:F4} min \n{2:F4} max", framerateCurrent, min, max), Point.Zero, m_SpriteBatch);

            // The graph is drawn in a 90-pixel-high strip starting at x 200, to the right of the
            // text.
            Rectangle theArea = new Rectangle(200, 10, device.Viewport.Width - 200, 90);
            m_Graph.Draw(device, theArea, Color.Red, -0.01f, 0.1f, false);
            m_SpriteBatch.End();

            base.Draw(gameTime, device);
        }
    }
}
