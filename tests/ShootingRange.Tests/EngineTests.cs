using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BulletEngine;
using Xunit;

namespace ShootingRange.Tests
{
    [Collection("Game")]
    public class EngineTests
    {
        readonly GameFixture m_Fixture;
        public EngineTests(GameFixture fixture) { m_Fixture = fixture; }

        [Fact]
        public void ProjectileUnitTestPasses()
        {
            Projectile.UnitTest();
        }

        [Fact]
        public void TexturedQuadDrawsItsTextureOnTheQuad()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                GraphicsDevice device = m_Fixture.Game.GraphicsDevice;
                Texture2D red = new Texture2D(device, 1, 1);
                red.SetData(new[] { Color.Red });
                TexturedQuad quad = new TexturedQuad(device, red, new Quad(Vector3.Zero, Vector3.Backward, Vector3.Up, 1, 1));
                RenderTarget2D target = new RenderTarget2D(device, 32, 32, false, SurfaceFormat.Color, DepthFormat.Depth24);

                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                device.DepthStencilState = DepthStencilState.Default;
                device.RasterizerState = RasterizerState.CullCounterClockwise;
                quad.Draw(device, Matrix.CreateLookAt(new Vector3(0, 0, 2), Vector3.Zero, Vector3.Up),
                    Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 10), Color.Black);
                device.SetRenderTarget(null);

                Color[] pixels = new Color[32 * 32];
                target.GetData(pixels);
                Color centre = pixels[16 * 32 + 16];
                Assert.True(centre.R > 100 && centre.G < 60 && centre.B < 60, "centre " + centre);
                Assert.Equal(Color.Black, pixels[0]);
                yield break;
            }
        }

        [Fact]
        public void LineGraphKeepsTheLatestValuesUpToItsCapacity()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                LineGraph graph = new LineGraph(3, m_Fixture.Game.GraphicsDevice);
                float min, max, mean;
                foreach (float value in new[] { 10f, 2f, 3f, 4f })
                    graph.AddValue(value);
                graph.GetMinMaxMean(out min, out max, out mean);
                Assert.Equal(new[] { 2f, 4f, 3f }, new[] { min, max, mean });
                graph.ClearValues();
                graph.AddValue(7);
                graph.GetMinMaxMean(out min, out max, out mean);
                Assert.Equal(new[] { 7f, 7f, 7f }, new[] { min, max, mean });
                yield break;
            }
        }
    }
}
