/*
 * Draws a rifle scope overlay: either a texture reticle or a mil-dot reticle built from
 * rectangles, followed by a scope shadow texture. Every size is an angle in radians scaled against
 * the current field of view. The style chosen at construction fixes the zoom range (MinFOV to
 * MaxFOV), and for the ACOG style only, it also decides which reticle texture LoadContent loads.
 * SetFOV sets the field of view that Draw divides every angle by, so a smaller field of view makes
 * the marks larger on screen. Initialize must run before Draw, because it builds the list of
 * rectangle arrays that Draw fills in and renders.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BulletEngine;

namespace ShootingRange
{
    public class Reticle : GameObjectBase
    {
        /// <summary>
        /// Only ACOG_M193 gets a reticle texture; the three mil-dot styles differ only in the zoom
        /// limits the constructor assigns.
        /// </summary>
        public enum EStyle
        {
            MilDot_4x = 0,
            MilDot_10x,
            MilDot_25x,
            ACOG_M193,
        }

        protected SpriteBatch m_SpriteBatch;

        private Texture2D m_Texture;
        private Texture2D m_ShadowTexture;
        private Color m_Color;
        /// <summary>
        /// Field of view in radians that corresponds to the viewport height; it stays 1.0 until
        /// SetFOV is called, and every angle-to-pixel conversion divides by it.
        /// </summary>
        private float FOV_Radians = 1.0f;
        /// <summary>
        /// These defaults are replaced in the constructor for every style in its switch; readonly
        /// fields may still be assigned there.
        /// </summary>
        public readonly float MaxFOV = 1.0f;
        public readonly float MinFOV = 0.001f;

        public readonly EStyle ReticleStyle;

        /// <summary>
        /// Holds references to the nine arrays below, not copies, so when Draw rewrites their
        /// elements each frame, the loop over allRects draws the new positions.
        /// </summary>
        Rectangle[][] allRects;
        /// <summary>
        /// Fixed counts: four dots in each direction from centre, four fine hashes on the up and
        /// right sides, four 10-mil marks, two thin inner lines and four thick outer bars.
        /// </summary>
        Rectangle[] reticleHashesUp = new Rectangle[4];
        Rectangle[] reticleHashesUpFine = new Rectangle[4];
        Rectangle[] reticleHashesDown = new Rectangle[4];
        Rectangle[] reticleHashesLeft = new Rectangle[4];
        Rectangle[] reticleHashesRight = new Rectangle[4];
        Rectangle[] reticleHashesRightFine = new Rectangle[4];
        Rectangle[] reticleHashes10Mil = new Rectangle[4];
        Rectangle[] crossHairsInner = new Rectangle[2];
        Rectangle[] crossHairsOuter = new Rectangle[4];

        public Reticle(EStyle style)
            : base(GameShell.GetTheGame())
        {
            m_Color = Color.Black;
            ReticleStyle = style;

            switch (ReticleStyle)
            {
                case EStyle.MilDot_4x:
                    MinFOV = 0.035f;
                    MaxFOV = 0.1f;
                    break;
                case EStyle.MilDot_10x:
                    MinFOV = 0.015f;
                    MaxFOV = 0.04f;
                    break;
                case EStyle.MilDot_25x:
                    MinFOV = 0.008f;
                    MaxFOV = 0.016f;
                    break;
                case EStyle.ACOG_M193:
                    MinFOV = 0.025f;
                    MaxFOV = 0.123f;
                    break;
            }
        }

        public override void Initialize()
        {
            allRects = new Rectangle[][]
            {
                reticleHashesUp,
                reticleHashesUpFine,
                reticleHashesDown,
                reticleHashesLeft,
                reticleHashesRight ,
                reticleHashesRightFine,
                reticleHashes10Mil ,
                crossHairsInner ,
                crossHairsOuter,
            };
            base.Initialize();
        }

        protected override void LoadContent(GraphicsDevice GraphicsDevice)
        {
            m_SpriteBatch = new SpriteBatch(GraphicsDevice);
            m_ShadowTexture = Game.Content.Load<Texture2D>("Texture/scope_circle_shadow");

            switch (ReticleStyle)
            {
                case EStyle.ACOG_M193:
                    m_Texture = Game.Content.Load<Texture2D>("Texture/reticle_acog_m193");
                    break;
            }

            base.LoadContent(GraphicsDevice);
        }

        public override void Update(DualGameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Converts an angle to pixels as its share of the field of view times the viewport height,
        /// then bumps even results up by one so a mark can be centred on a single pixel. Example:
        /// with height 720 and FOV 0.04, 0.001 rad gives 18, which becomes 19; 0.0002 rad gives
        /// 3.6, truncated to 3, which stays 3.
        /// </summary>
        public int CalcPixelSizeFromAngle(float radians, GraphicsDevice GraphicsDevice)
        {
            int pixelSize = (int)(GraphicsDevice.Viewport.Height * (radians / FOV_Radians));
            if (pixelSize % 2 == 0) pixelSize++;
            return pixelSize;
        }

        public override void Draw(DualGameTime gameTime, GraphicsDevice GraphicsDevice)
        {
            if (Enabled)
            {
                m_SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                // Only the ACOG style loads m_Texture, so every mil-dot style takes the rectangle
                // branch below.
                if (m_Texture != null)
                {
                    Vector2 widthHeightInRadians = new Vector2(0.01f, 0.01f);

                    switch (ReticleStyle)
                    {
                        case EStyle.ACOG_M193:
                            widthHeightInRadians = new Vector2(0.005f, 0.02f);
                            break;
                    }

                    // Both sizes scale by viewport height over FOV, the same factor used for the
                    // marks, so the texture keeps its 0.005 by 0.02 rad proportions.
                    int width = (int)(GraphicsDevice.Viewport.Height * (widthHeightInRadians.X / FOV_Radians));
                    int height = (int)(GraphicsDevice.Viewport.Height * (widthHeightInRadians.Y / FOV_Radians));

                    Point center = new Point(GraphicsDevice.Viewport.X + GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Y + GraphicsDevice.Viewport.Height / 2);

                    // Centred horizontally, but with its top edge at the screen centre, so the
                    // texture hangs below the aim point.
                    Rectangle dest = new Rectangle(center.X - width / 2, center.Y, width, height);

                    m_SpriteBatch.Draw(m_Texture, dest, Color.White);
                }
                else
                {
                    // Assumes that the mil radians apply to the height of the viewport

                    float PixelSize = CalcPixelSizeFromAngle(0.01f, GraphicsDevice);

                    var basePos = new Point(GraphicsDevice.Viewport.X + GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Y + GraphicsDevice.Viewport.Height / 2);
                    int hashSm = CalcPixelSizeFromAngle(0.0002f, GraphicsDevice);
                    int hashLg = CalcPixelSizeFromAngle(0.0004f, GraphicsDevice);

                    // Dots are 0.2 mrad squares spaced 1 mrad apart; hashLg, 0.4 mrad, is the
                    // thickness of the outer crosshair bars.
                    int hashSpacing = CalcPixelSizeFromAngle(0.001f, GraphicsDevice);

                    for (int i = 0; i < reticleHashesUp.Length; i++)
                    {
                        // Dot i sits (i + 1) mrad above centre, so the four dots cover 1 to 4
                        // mrad.
                        reticleHashesUp[i] = new Rectangle(basePos.X - hashSm / 2, basePos.Y - hashSpacing * (i + 1) - hashSm / 2, hashSm, hashSm);
                    }

                    for (int i = 0; i < reticleHashesUpFine.Length; i++)
                    {
                        // Fine hashes are 1-pixel lines that start at the fourth dot and continue
                        // beyond it, spaced by one dot size (0.2 mrad).
                        reticleHashesUpFine[i] = new Rectangle(basePos.X - hashSm / 2, basePos.Y - hashSpacing * 4 - hashSm * (i + 1), hashSm, 1);
                    }

                    for (int i = 0; i < reticleHashesDown.Length; i++)
                    {
                        reticleHashesDown[i] = new Rectangle(basePos.X - hashSm / 2, basePos.Y + hashSpacing * (i + 1) - hashSm / 2, hashSm, hashSm);
                    }

                    for (int i = 0; i < reticleHashesLeft.Length; i++)
                    {
                        reticleHashesLeft[i] = new Rectangle(basePos.X - hashSpacing * (i + 1) - hashSm / 2, basePos.Y - hashSm / 2, hashSm, hashSm);
                    }

                    for (int i = 0; i < reticleHashesRight.Length; i++)
                    {
                        reticleHashesRight[i] = new Rectangle(basePos.X + hashSpacing * (i + 1) - hashSm / 2, basePos.Y - hashSm / 2, hashSm, hashSm);
                    }

                    for (int i = 0; i < reticleHashesRightFine.Length; i++)
                    {
                        reticleHashesRightFine[i] = new Rectangle(basePos.X + hashSpacing * 4 + hashSm * (i + 1), basePos.Y - hashSm / 2, 1, hashSm);
                    }

                    // Four 1-pixel lines, each 10 dot sizes (2 mrad) long, crossing each axis 10
                    // mrad from centre.
                    reticleHashes10Mil[0] = new Rectangle(basePos.X - hashSm * 5, basePos.Y - hashSpacing * 10, hashSm * 10, 1);
                    reticleHashes10Mil[1] = new Rectangle(basePos.X - hashSm * 5, basePos.Y + hashSpacing * 10, hashSm * 10, 1);
                    reticleHashes10Mil[2] = new Rectangle(basePos.X - hashSpacing * 10, basePos.Y - hashSm * 5, 1, hashSm * 10);
                    reticleHashes10Mil[3] = new Rectangle(basePos.X + hashSpacing * 10, basePos.Y - hashSm * 5, 1, hashSm * 10);

                    // The inner region is 0.01 rad (10 mrad) wide; the thin crosshair lines span
                    // it, and the thick outer bars start at its edge.
                    int circleSmall = (int)(PixelSize + .5f);
                    Rectangle circleRect = new Rectangle(basePos.X - circleSmall / 2, basePos.Y - circleSmall / 2, circleSmall, circleSmall);

                    crossHairsInner[0] = new Rectangle(circleRect.X, circleRect.Y + circleRect.Height / 2, circleRect.Width, 1);
                    // Using Height for the X offset gives the same result as Width because
                    // circleRect is square.
                    crossHairsInner[1] = new Rectangle(circleRect.X + circleRect.Height / 2, circleRect.Y, 1, circleRect.Height);

                    // The outer bars run outward from the circle edge: the left bar starts at x 0
                    // and the top bar at y 0, and the right and bottom bars have the same lengths
                    // as the left and top bars.
                    crossHairsOuter[0] = new Rectangle(0, basePos.Y - hashLg / 2, basePos.X - circleSmall / 2, hashLg);
                    crossHairsOuter[1] = new Rectangle(basePos.X + circleSmall / 2, basePos.Y - hashLg / 2, +basePos.X - circleSmall / 2, hashLg);
                    crossHairsOuter[2] = new Rectangle(basePos.X - hashLg / 2, 0, hashLg, basePos.Y - circleSmall / 2);
                    crossHairsOuter[3] = new Rectangle(basePos.X - hashLg / 2, basePos.Y + circleSmall / 2, hashLg, basePos.Y - circleSmall / 2);

                    foreach (var rects in allRects)
                    {
                        foreach (var rect in rects)
                        {
                            // Every mark is the game's white texture tinted by m_Color, which is
                            // black unless SetColor has changed it.
                            m_SpriteBatch.Draw(((GameShell)Game).whiteTex, rect, m_Color);
                        }
                    }
                }

                if (m_ShadowTexture != null)
                {
                    // The shadow is scaled by MaxFOV over the current FOV on both axes. At full
                    // zoom-out it matches the viewport, and at half of MaxFOV it is twice the
                    // viewport size, so the ring widens as the scope zooms in. Before SetFOV is
                    // called, the ratio uses the 1.0 default.
                    int width = (int)(GraphicsDevice.Viewport.Width * (MaxFOV / FOV_Radians));
                    int height = (int)(GraphicsDevice.Viewport.Height * (MaxFOV / FOV_Radians));

                    Point center = new Point(GraphicsDevice.Viewport.X + GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Y + GraphicsDevice.Viewport.Height / 2);

                    Rectangle dest = new Rectangle(center.X - width / 2, center.Y - height / 2, width, height);

                    m_SpriteBatch.Draw(m_ShadowTexture, dest, Color.White);
                }


                m_SpriteBatch.End();
            }

            // The base draw runs whether or not the reticle is enabled.
            base.Draw(gameTime, GraphicsDevice);
        }

        public void SetColor(Color color)
        {
            m_Color = color;
        }
        /// <summary>
        /// Stored as given, with no clamp to the MinFOV..MaxFOV range.
        /// </summary>
        public void SetFOV(float FOV)
        {
            FOV_Radians = FOV;
        }
    }
}
