/*
 * Engine-level tests, each run on the game thread through the shared fixture: the projectile's
 * self test, a textured quad drawn into a small off-screen target, a line graph's rolling
 * statistics, a shadowed scene drawn into the caller's target and viewport, and the volume drop of
 * positioned sounds with distance. Each script does all its work in its first step and ends with
 * yield break, so it finishes in the frame it starts.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using BulletEngine;
using Xunit;

namespace ShootingRange.Tests
{
    /// <summary>
    /// The "Game" collection gives every class marked with it the same GameFixture, so all these
    /// tests share one running game.
    /// </summary>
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
            // A local iterator, so the fixture can step it on the game thread, where the
            // GraphicsDevice is used; nothing in it runs until the driver's first MoveNext.
            IEnumerable Script()
            {
                GraphicsDevice device = m_Fixture.Game.GraphicsDevice;
                Texture2D red = new Texture2D(device, 1, 1);
                red.SetData(new[] { Color.Red });
                TexturedQuad quad = new TexturedQuad(device, red, new Quad(Vector3.Zero, Vector3.Backward, Vector3.Up, 1, 1));
                // The target is 32×32 with a depth buffer, so the default depth test works while
                // the quad is drawn into it.
                RenderTarget2D target = new RenderTarget2D(device, 32, 32, false, SurfaceFormat.Color, DepthFormat.Depth24);

                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                device.DepthStencilState = DepthStencilState.Default;
                device.RasterizerState = RasterizerState.CullCounterClockwise;
                // The camera sits at z = 2 looking at the origin; with a 45° field of view the
                // visible height there is 2·2·tan(22.5°) ≈ 1.66 units, so the 1×1 quad covers the
                // centre but not the corners.
                quad.Draw(device, Matrix.CreateLookAt(new Vector3(0, 0, 2), Vector3.Zero, Vector3.Up),
                    Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 10), Color.Black);
                device.SetRenderTarget(null);

                Color[] pixels = new Color[32 * 32];
                target.GetData(pixels);
                // Index 16 * 32 + 16 is row 16, column 16 of the 32-wide target: the centre pixel.
                Color centre = pixels[16 * 32 + 16];
                // Accepts any strongly red pixel rather than exactly Color.Red.
                Assert.True(centre.R > 100 && centre.G < 60 && centre.B < 60, "centre " + centre);
                // Pixel 0 is the top-left corner, outside the quad, so it must still hold the
                // clear colour.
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
                // With a capacity of 3, the first value 10 drops out, leaving 2, 3 and 4: min 2,
                // max 4, mean (2 + 3 + 4) / 3 = 3.
                foreach (float value in new[] { 10f, 2f, 3f, 4f })
                    graph.AddValue(value);
                graph.GetMinMaxMean(out min, out max, out mean);
                Assert.Equal(new[] { 2f, 4f, 3f }, new[] { min, max, mean });
                // After ClearValues a single 7 gives 7 for min, max and mean, showing no earlier
                // value is still counted.
                graph.ClearValues();
                graph.AddValue(7);
                graph.GetMinMaxMean(out min, out max, out mean);
                Assert.Equal(new[] { 7f, 7f, 7f }, new[] { min, max, mean });
                yield break;
            }
        }

        /// <summary>
        /// A scene object that records the render targets and viewport bound on the device when the
        /// scene calls its Draw3D; each call overwrites them, so they hold the last call's state.
        /// </summary>
        class DrawProbe : SceneObject
        {
            public RenderTargetBinding[] Targets;
            public Viewport Viewport;

            public DrawProbe(SceneManager scene) : base(scene, 0) { }

            public override void Draw3D(ref RenderSettings settings, ETechnique technique)
            {
                Targets = settings.GraphicsDevice.GetRenderTargets();
                Viewport = settings.GraphicsDevice.Viewport;
            }
        }

        [Fact]
        public void ShadowedSceneIsLitInTheCallersTargetAndViewport()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                GraphicsDevice device = m_Fixture.Game.GraphicsDevice;
                SceneManager scene = new SceneManager(m_Fixture.Game);
                new SceneLightShadow(scene, new Vector3(1, -1, -1), Color.White).Initialize();
                DrawProbe probe = new DrawProbe(scene);
                RenderTarget2D target = new RenderTarget2D(device, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24);
                Viewport corner = new Viewport(8, 8, 32, 32);

                device.SetRenderTarget(target);
                // The shadow light adds shadow work to DrawScene; the assertions check that the
                // last Draw3D call still sees the target and the 32×32 corner viewport the caller
                // set.
                scene.DrawScene(Matrix.Identity, Matrix.Identity, Matrix.Identity, Vector3.Zero, corner, device, true);
                device.SetRenderTarget(null);

                Assert.Same(target, probe.Targets[0].RenderTarget);
                Assert.Equal(corner.Bounds, probe.Viewport.Bounds);
                yield break;
            }
        }

        [Fact]
        public void PositionedSoundsFallOffTwentyDecibelsPerTenfoldDistance()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                SoundManager sounds = new SoundManager(m_Fixture.Game);
                SoundEffect shot = m_Fixture.Game.Content.Load<SoundEffect>("Sound/RifleShot");
                // Both shots are played with the same arguments except position, the second ten
                // times farther along the same axis from the origin.
                sounds.PlayEffect(shot, new Vector3(0, 0, -1), 120, false);
                sounds.PlayEffect(shot, new Vector3(0, 0, -10), 120, false);
                // Reads the manager's private list by reflection and takes index 0 as the first
                // effect played and index 1 as the second.
                IList playing = Peek.Field<IList>(sounds, "m_PlayingEffects");
                float near = Peek.Field<SoundEffectInstance>(playing[0], "Effect").Volume;
                float far = Peek.Field<SoundEffectInstance>(playing[1], "Effect").Volume;
                sounds.ClearAllEffects();

                // 20 dB less intensity is a tenth of it: the square root of that in amplitude.
                Assert.Equal(Math.Sqrt(0.1), far / near, 3);
                yield break;
            }
        }
    }
}
