/*
 * Keeps a ring buffer of the most recent float samples and draws them as a line strip across a
 * screen rectangle. AddValue overwrites the oldest sample once the buffer is full. ValueAt maps a
 * position counted from the oldest sample onto the ring, and both GetMinMaxMean and Draw read
 * samples only through it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
    /// <summary>
    /// Keeps the latest values (up to its capacity) and draws them as a line in a screen
    /// rectangle.
    /// </summary>
    public class LineGraph
    {
        private float[] m_Values;
        private int m_Count;
        /// <summary>
        /// Slot the next value is written to; together with m_Count it locates the oldest slot.
        /// </summary>
        private int m_Next;
        private BasicEffect m_Effect;

        public LineGraph(int capacity, GraphicsDevice device)
        {
            m_Values = new float[capacity];
            m_Effect = new BasicEffect(device);
            m_Effect.VertexColorEnabled = true;
        }

        public void AddValue(float value)
        {
            m_Values[m_Next] = value;
            m_Next = (m_Next + 1) % m_Values.Length;
            m_Count = Math.Min(m_Count + 1, m_Values.Length);
        }

        public void ClearValues()
        {
            m_Count = 0;
            m_Next = 0;
        }

        private float ValueAt(int i)
        {
            // Example with capacity 4 after six values (m_Next 2, m_Count 4): i = 0 gives (2 - 4 +
            // 0 + 4) % 4 = 2, the oldest kept value; adding the length keeps the index from going
            // negative.
            return m_Values[(m_Next - m_Count + i + m_Values.Length) % m_Values.Length];
        }

        public void GetMinMaxMean(out float min, out float max, out float mean)
        {
            // All three stay 0 when no values are stored.
            min = max = mean = 0;
            for (int i = 0; i < m_Count; i++)
            {
                float value = ValueAt(i);
                min = (i == 0) ? value : Math.Min(min, value);
                max = (i == 0) ? value : Math.Max(max, value);
                mean += value / m_Count;
            }
        }

        /// <summary>
        /// Draws the values oldest first from left to right; min and max are the values at the
        /// bottom and top of the rectangle, or, with autoScale, those of the values themselves.
        /// </summary>
        public void Draw(GraphicsDevice device, Rectangle area, Color color, float min, float max, bool autoScale)
        {
            if (m_Count < 2)
                return;
            if (autoScale)
            {
                float mean;
                GetMinMaxMean(out min, out max, out mean);
            }

            VertexPositionColor[] vertices = new VertexPositionColor[m_Count];
            for (int i = 0; i < m_Count; i++)
            {
                // When all values are equal, every point lies on the bottom edge; values outside
                // min to max are clamped to the edges.
                float height = (max > min) ? (ValueAt(i) - min) / (max - min) : 0;
                // X steps by the width over capacity minus one, so the line spans the whole width
                // only once the buffer is full.
                vertices[i] = new VertexPositionColor(new Vector3(
                    area.Left + area.Width * i / (float)(m_Values.Length - 1),
                    area.Bottom - area.Height * MathHelper.Clamp(height, 0, 1), 0), color);
            }

            // Maps pixel coordinates onto the viewport with y pointing down, matching the
            // rectangle.
            m_Effect.Projection = Matrix.CreateOrthographicOffCenter(0, device.Viewport.Width, device.Viewport.Height, 0, 0, 1);
            device.DepthStencilState = DepthStencilState.None;
            foreach (EffectPass pass in m_Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.LineStrip, vertices, 0, m_Count - 1);
            }
        }
    }
}
