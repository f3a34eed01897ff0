/*
 * Draws a labelled gamepad diagram: the caller sets a label string for each control, calls
 * LoadContent once, then calls Draw every frame with a screen offset. Draw opens and closes its
 * own SpriteBatch, so it must not be called between another Begin and End on the same batch. The
 * top view of the controller is drawn only when a trigger or shoulder label is set, and the front
 * view is then pushed below it. Each non-empty label becomes a line from a text anchor to a fixed
 * pixel spot on the image, plus text justified at that anchor.
 */
using BulletEngine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ShootingRange
{
    public class ControlMapDisplay
    {
        private Texture2D m_WhiteTex;
        private Texture2D m_ControllerFrontImage;
        private Texture2D m_ControllerTopImage;

        public Color TextColor = Color.White;
        public Color LineColor = Color.Gray;
        /// <summary>
        /// Scales every colour drawn here, since Color times float multiplies all four channels:
        /// 255 gives full strength, while 128 gives 128/255 ≈ 0.5, which halves both the colour and
        /// its alpha.
        /// </summary>
        public byte Alpha = 255;
        /// <summary>
        /// A null or empty label skips that control entirely: no line and no text are drawn for it.
        /// </summary>
        public string LeftStick;
        public string RightStick;
        public string DPad;
        public string Back;
        public string Start;
        public string A;
        public string B;
        public string X;
        public string Y;
        public string LeftTrigger;
        public string RightTrigger;
        public string LeftShoulder;
        public string RightShoulder;

        public ControlMapDisplay()
        {

        }

        /// <summary>
        /// Must run before Draw, because Draw reads the width and height of both controller
        /// textures to lay out the image rectangles and the label anchors.
        /// </summary>
        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            m_ControllerFrontImage = content.Load<Texture2D>("Texture/con_front_ortho");
            m_ControllerTopImage = content.Load<Texture2D>("Texture/con_top_ortho");

            m_WhiteTex = GameShell.GetTheGame().whiteTex;
        }

        public void Draw(Vector2 offset, GraphicsDevice device, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Only the trigger and shoulder labels decide this, because those are the controls
            // placed against the top-view image.
            bool displayTopImage = !string.IsNullOrEmpty(LeftTrigger) ||
                !string.IsNullOrEmpty(LeftShoulder) ||
                !string.IsNullOrEmpty(RightTrigger) ||
                !string.IsNullOrEmpty(RightShoulder);
                                    
            // Tint for the controller images themselves; the lines and text get their own
            // alpha-scaled colours in DrawTextAndLine.
            Color imageColor = Color.White * (this.Alpha / 255.0f);
            if (displayTopImage)
            {
                // Drawn at the texture's native pixel size, so the hard-coded button points below
                // only line up with artwork of exactly the expected size.
                Rectangle controllerTopImageRect = new Rectangle((int)offset.X, (int)offset.Y, m_ControllerTopImage.Width, m_ControllerTopImage.Height);
                spriteBatch.Draw(m_ControllerTopImage, controllerTopImageRect, imageColor);
                int imageTop_Width = m_ControllerTopImage.Width;

                if (!string.IsNullOrEmpty(LeftTrigger))
                {
                    // Both points are relative to the top image's corner; the negative text x puts
                    // the left-side labels outside the image, to its left.
                    Vector2 textPos = new Vector2(-20, 60);
                    Vector2 buttonPos = new Vector2(120, 60);
                    this.DrawTextAndLine(textPos + offset, buttonPos + offset, this.LeftTrigger, true, device, spriteBatch);
                }

                if (!string.IsNullOrEmpty(LeftShoulder))
                {
                    Vector2 textPos = new Vector2(-10, 126);
                    Vector2 buttonPos = new Vector2(108, 126);
                    this.DrawTextAndLine(textPos + offset, buttonPos + offset, this.LeftShoulder, true, device, spriteBatch);
                }

                if (!string.IsNullOrEmpty(this.RightTrigger))
                {
                    // Right-side text anchors follow the texture width, but the button points are
                    // fixed pixels, so a wider texture moves only the text.
                    Vector2 textPos = new Vector2(imageTop_Width + 20, 60);
                    Vector2 buttonPos = new Vector2(372, 60);
                    this.DrawTextAndLine(textPos + offset, buttonPos + offset, this.RightTrigger, false, device, spriteBatch);
                }

                if (!string.IsNullOrEmpty(RightShoulder))
                {
                    Vector2 textPos = new Vector2(imageTop_Width + 10, 126);
                    Vector2 buttonPos = new Vector2(386, 126);
                    this.DrawTextAndLine(textPos + offset, buttonPos + offset, this.RightShoulder, false, device, spriteBatch);
                }
            }

            // The front image starts 10 px below the top image when that image is shown. For
            // example, a 150 px tall top image puts the front image at offset.Y + 160; otherwise
            // it sits at the offset itself.
            Vector2 controllerFront_Offset = offset +
                (displayTopImage ? new Vector2(0, 10 + m_ControllerTopImage.Height) : Vector2.Zero);
            Rectangle controllerFrontImageRect = new Rectangle((int)controllerFront_Offset.X, (int)controllerFront_Offset.Y, m_ControllerFrontImage.Width, m_ControllerFrontImage.Height);
            spriteBatch.Draw(m_ControllerFrontImage, controllerFrontImageRect, imageColor);
            int imageWidth = m_ControllerFrontImage.Width;

            // From here on, every position is relative to the front image's corner rather than the
            // original offset.
            if (!string.IsNullOrEmpty(this.LeftStick))
            {
                Vector2 textPos = new Vector2(-10, 90);
                Vector2 buttonPos = new Vector2(114, 90);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.LeftStick, true, device, spriteBatch);
            }

            if (!string.IsNullOrEmpty(this.DPad))
            {
                Vector2 textPos = new Vector2(-10, 170);
                Vector2 buttonPos = new Vector2(178, 170);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.DPad, true, device, spriteBatch);
            }

            if (!string.IsNullOrEmpty(this.Back))
            {
                // The Back text sits on the image's top edge, and its line reaches down to the
                // button at y 92.
                Vector2 textPos = new Vector2(30, 0);
                Vector2 buttonPos = new Vector2(200, 0 + 92);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.Back, true, device, spriteBatch);
            }

            if (!string.IsNullOrEmpty(this.RightStick))
            {
                Vector2 textPos = new Vector2(imageWidth + 10, 200);
                Vector2 buttonPos = new Vector2(316, 172);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.RightStick, false, device, spriteBatch);
            }

            if (!string.IsNullOrEmpty(this.Start))
            {
                // A negative y places the Start label above the front image; with the top image
                // shown, this falls into the 10 px gap or onto the top image.
                Vector2 textPos = new Vector2(imageWidth - 40, -30);
                Vector2 buttonPos = new Vector2(302, 92);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.Start, false, device, spriteBatch);
            }

            if (!string.IsNullOrEmpty(this.A))
            {
                Vector2 textPos = new Vector2(imageWidth, 0 + 150);
                Vector2 buttonPos = new Vector2(390, 128);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.A, false, device, spriteBatch);
            }

            if (!string.IsNullOrEmpty(this.B))
            {
                Vector2 textPos = new Vector2(imageWidth - 5, -100 + 200);
                Vector2 buttonPos = new Vector2(426, 90);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.B, false, device, spriteBatch);
            }

            if (!string.IsNullOrEmpty(this.X))
            {
                Vector2 textPos = new Vector2(imageWidth - 10, -150 + 200);
                Vector2 buttonPos = new Vector2(352, 90);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.X, false, device, spriteBatch);
            }

            if (!string.IsNullOrEmpty(this.Y))
            {
                Vector2 textPos = new Vector2(imageWidth - 15, -200 + 200);
                Vector2 buttonPos = new Vector2(390, 54);
                this.DrawTextAndLine(textPos + controllerFront_Offset, buttonPos + controllerFront_Offset, this.Y, false, device, spriteBatch);
            }

            // With deferred sorting, nothing reaches the GPU until this call, and sprites are then
            // drawn in submission order, so later labels cover earlier ones.
            spriteBatch.End();
        }

        /// <summary>
        /// The line is drawn before the text, so the text is painted over the line's end at
        /// textPos; textOnLeft selects left justification, and false selects right justification.
        /// </summary>
        private void DrawTextAndLine(Vector2 textPos, Vector2 buttonPos, string text, bool textOnLeft, GraphicsDevice device, SpriteBatch spriteBatch)
        {
            Color color = this.LineColor * (this.Alpha / 255.0f);
            GameShell.DrawLine(textPos, buttonPos, 2, color, device, spriteBatch);

            color = this.TextColor * (this.Alpha / 255.0f);

            GameShell.DrawJustifiedText(text, textPos, textOnLeft ? GameShell.ETextJustify.LeftMid : GameShell.ETextJustify.RightMid, color, spriteBatch);
        }
    }
}
