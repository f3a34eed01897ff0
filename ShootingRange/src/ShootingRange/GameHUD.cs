/*
 * Draws the 2D overlay that sits on top of the range scene each frame, through one SpriteBatch.
 * Other code pushes state in through the setter methods: rifle, rifle input, target, wind, field
 * of view, magazine contents, grip colour, panel toggles and a draw callback. Draw reads that
 * state, plus the view mode and difficulty from GameShell's active game, and picks which panels to
 * show. It then calls the private Draw helpers inside a single Begin/End pair. LoadContent must
 * run before Draw, because it creates the sprite batch and the textures.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BulletEngine;

namespace ShootingRange
{
  public class GameHUD : BulletEngine.GameObjectBase
  {
    /// <summary>
    /// Called at the start of Draw, before the HUD batch is begun, with the HUD's own SpriteBatch;
    /// a callback that draws with that batch has to Begin and End it itself, and whatever it draws
    /// lies under the HUD.
    /// </summary>
    public delegate void HUDDrawCallback(SpriteBatch spriteBatch, GraphicsDevice GraphicsDevice);

    /// <summary>
    /// Created in LoadContent and used by every drawing step in Draw, so Draw depends on
    /// LoadContent having run first.
    /// </summary>
    SpriteBatch m_SpriteBatch = null;
    Rifle m_ActiveRifle = null;
    RifleInput m_RifleInput = null;
    Target m_ActiveTarget = null;
    /// <summary>
    /// Field of view in radians; it is used only by the diagnostics line, which converts it to
    /// degrees.
    /// </summary>
    float m_FOV = 0;
    /// <summary>
    /// Only the X component is read: its absolute value is the wind speed, and its sign picks the
    /// side, with zero or positive meaning "from the left".
    /// </summary>
    Vector3 m_WindVelocity = Vector3.Zero;
    Color m_GripStickColor = Color.White;
    /// <summary>
    /// Sets the width of the magazine box; the round count below decides how many cartridges are
    /// drawn in it.
    /// </summary>
    int m_MagazineCapacity = 0;
    int m_MagazineRoundCount = 0;
    /// <summary>
    /// When true, DrawMagazine draws one more cartridge just outside the left edge of the magazine
    /// box.
    /// </summary>
    bool m_ChamberLoaded = false;
    Texture2D m_CartridgeTex = null;
    Texture2D m_StickGripTex = null;
    Texture2D m_RifleSilhouetteTex = null;
    Texture2D m_WindIndicatorTex = null;
    bool m_ShowDropTable = false;
    bool m_ShowRangeEstimator = false;
    /// <summary>
    /// Default of 0.005 rad is 5.00 mil, which puts a 1 m item at an estimated 1 / 0.005 = 200 m.
    /// </summary>
    float m_RangeEstimatorReticleSizeRadians = 0.005f;
    HUDDrawCallback m_DrawCallback = null;

    /// <summary>
    /// Angle (in radians) of the virtual reticle for the Range Estimator HUD.
    /// </summary>
    public float RangeEstimatorReticleSizeRadians { get { return m_RangeEstimatorReticleSizeRadians; } }

    public GameHUD(GameBase game) : base(game) { }

    public override void Initialize()
    {
      base.Initialize();
    }

    /// <summary>
    /// Loads the HUD textures. The rifle silhouette is loaded only if a rifle with a non-empty
    /// silhouette name was already set, so a rifle set later gets no silhouette.
    /// </summary>
    protected override void LoadContent(GraphicsDevice GraphicsDevice)
    {
      m_SpriteBatch = new SpriteBatch(GraphicsDevice);

      m_CartridgeTex = Game.Content.Load<Texture2D>(@"Texture/HUD_Cartridge");
      m_StickGripTex = Game.Content.Load<Texture2D>(@"Texture/HUD_Grip");
      m_WindIndicatorTex = Game.Content.Load<Texture2D>(@"Texture/HUD_WindLeft");
      if (null != m_ActiveRifle && !String.IsNullOrEmpty(m_ActiveRifle.Properties.SilhouetteTextureName))
        m_RifleSilhouetteTex = Game.Content.Load<Texture2D>(m_ActiveRifle.Properties.SilhouetteTextureName);

      base.LoadContent(GraphicsDevice);
    }

    /// <summary>
    /// Update the current HUD
    /// </summary>
    /// <param name="gameTime">Time passed since the last call to Update.</param>
    public override void Update(DualGameTime gameTime)
    {
      base.Update(gameTime);
    }

    /// <summary>
    /// Draw the HUD.
    /// </summary>
    /// <param name="gameTime">Time passed since the last call to Draw.</param>
    /// <param name="GraphicsDevice">GraphicsDevice for rendering.</param>
    public override void Draw(DualGameTime gameTime, GraphicsDevice GraphicsDevice)
    {
      GameShell theGame = GameShell.GetTheGame();
      // The callback runs before the HUD batch opens, so anything it draws ends up beneath every
      // HUD element.
      if (null != m_DrawCallback)
        m_DrawCallback(m_SpriteBatch, GraphicsDevice);

      // Anchor points taken from the title-safe area: top-left, bottom-left, and the middle of the
      // bottom edge, whose X is Left + (Right - Left) / 2.
      Vector2 topLeftCorner = new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Left, GraphicsDevice.Viewport.TitleSafeArea.Top);
      Vector2 bottomLeftCorner = new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Left, GraphicsDevice.Viewport.TitleSafeArea.Bottom);
      Vector2 bottomCenter = new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Left + (GraphicsDevice.Viewport.TitleSafeArea.Right - GraphicsDevice.Viewport.TitleSafeArea.Left) / 2, GraphicsDevice.Viewport.TitleSafeArea.Bottom);
      // Deferred sorting draws sprites in call order, so later calls in this method overlap
      // earlier ones; every HUD element is queued between this Begin and the End at the bottom.
      m_SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
      if (null != m_ActiveRifle)
      {
        // The Invalid view mode is drawn like the Rifle view here.
        if (theGame.ActiveGame.ViewMode == ShootingRangeGame.EViewMode.Rifle || theGame.ActiveGame.ViewMode == ShootingRangeGame.EViewMode.Invalid)
        {
          // The prompt shows only when the rifle is neither loaded nor loading and the game is not
          // over. It blinks by splitting each second into thirds, int(seconds * 3) % 3, and
          // showing the first two. For example, t = 1.5 s gives 4 % 3 = 1 and the prompt is shown;
          // t = 1.7 s gives 5 % 3 = 2 and it is hidden.
          if (!m_ActiveRifle.IsLoaded && !m_ActiveRifle.IsLoading && !theGame.ActiveGame.GameOver)
          {
            // blink reload indicator
            if (((int)(gameTime.TotalGameTime.TotalSeconds * 3.0) % 3) < 2)
            {
              string reloadText = " Reload";
              Vector2 reloadJustify = new Vector2(
                (GraphicsDevice.Viewport.TitleSafeArea.Left + GraphicsDevice.Viewport.TitleSafeArea.Right) / 2,
                (GraphicsDevice.Viewport.TitleSafeArea.Top + GraphicsDevice.Viewport.TitleSafeArea.Bottom) / 2);
              // The button glyph is right-justified and the text left-justified at the same point,
              // the safe-area centre, so the pair meets there; the leading space in the text keeps
              // them apart.
              GameShell.DrawButtonText(ButtonText.Buttons.A, reloadJustify, GameShell.ETextJustify.RightBottom, Color.White, m_SpriteBatch);
              GameShell.DrawJustifiedText(reloadText, reloadJustify, GameShell.ETextJustify.LeftBottom, Color.Yellow, m_SpriteBatch);
            }
          }
        }

        if (GameBase.EnableDiagnostics)
        {
          // Barrel length and twist are stored in metres and shown in centimetres; accuracy is
          // stored in radians and shown in mils (×1000).
          string rifleInfo = String.Format("Rifle: {0}, {1:F0} cm bbl, 1:{2:F0} cm twist, {3:F2} mil accuracy, {4} m zero",
            m_ActiveRifle.Properties.Name, m_ActiveRifle.Properties.BarrelLength * 100.0f,  m_ActiveRifle.Properties.BarrelTwistDist * 100.0f,
            m_ActiveRifle.Properties.AccuracyRadians * 1000.0f, m_ActiveRifle.Properties.ZeroDistance);
          // Projectile diameter is converted from metres to inches and mass from grams to grains;
          // the chambered count is 1 or 0 from IsLoaded.
          string ammoInfo = String.Format("Ammo: {0}, {1:F3} cal, {2:F0} gr, {3} in mag, {4} chambered",
            m_ActiveRifle.Properties.Projectile.Name, Units.ConvertMToIn(m_ActiveRifle.Properties.Projectile.Diameter), 
            Units.ConvertGramsToGrains(m_ActiveRifle.Properties.Projectile.Mass),
            m_ActiveRifle.MagazineCount, m_ActiveRifle.IsLoaded ? 1 : 0);
          // Target distance is the Z separation between target and rifle only, shown as "???" when
          // no target has been set.
          string targetInfo = String.Format("Target: {0} m dist, {1:F2} deg FOV, {2:F1} m/s wind from the {3}",
            m_ActiveTarget == null ? "???" : Math.Abs(m_ActiveTarget.Position.Z - m_ActiveRifle.Position.Z).ToString(), MathHelper.ToDegrees(m_FOV),
            Math.Abs(m_WindVelocity.X), m_WindVelocity.X >= 0.0f ? "left" : "right");

          // The three diagnostic lines are stacked 25 px apart, working upward from the
          // bottom-left corner.
          GameShell.DrawText(rifleInfo, bottomLeftCorner + new Vector2(5, -25), m_SpriteBatch);
          GameShell.DrawText(ammoInfo, bottomLeftCorner + new Vector2(5, -50), m_SpriteBatch);
          GameShell.DrawText(targetInfo, bottomLeftCorner + new Vector2(5, -75), m_SpriteBatch);

          if (null != m_ActiveRifle.FiredProjectile)
          {
            // Show last round data
            float actualSpeed = m_ActiveRifle.FiredProjectile.Velocity.Length();
            // Mass is divided by 1000 because it is kept in grams and the energy helper is fed
            // kilograms.
            float actualKEJoules = Units.ComputeKineticEnergyJoules(m_ActiveRifle.FiredProjectile.Properties.Mass / 1000.0f, actualSpeed);
            // Downrange is the absolute Z separation, and drop is the rifle's Y minus the bullet's
            // Y, so drop is positive when the bullet is below the muzzle height.
            string projInfo = String.Format("Last Bullet: {0:F1} m downrange, {1:F3} m drop, {2:F0} m/s, {3:F0} Joules",
              Math.Abs(m_ActiveRifle.FiredProjectile.Position.Z - m_ActiveRifle.Position.Z), m_ActiveRifle.Position.Y - m_ActiveRifle.FiredProjectile.Position.Y, actualSpeed, actualKEJoules);
            GameShell.DrawText(projInfo, bottomLeftCorner + new Vector2(5, -100), m_SpriteBatch);
          }
        }

        if (theGame.ActiveGame.ViewMode == ShootingRangeGame.EViewMode.Rifle || theGame.ActiveGame.ViewMode == ShootingRangeGame.EViewMode.Invalid)
        {
          if (m_ShowDropTable)
          {
            // Write drop table
            bool supersonic = m_ActiveRifle.DropTable[0].Velocity.Length() >= Projectile.GetSpeedOfSound(m_ActiveRifle.Altitude);
            // DropTable[0] supplies only the starting speed for the supersonic test. Its text slot
            // is replaced by the header row, so the formatting loop starts at index 1.
            string[] ddInfo = new string[m_ActiveRifle.DropTable.Length];
            Color[] ddColors = new Color[m_ActiveRifle.DropTable.Length];
            ddInfo[0] = "  Dist       Drop                       Windage";
            ddColors[0] = Color.White;
            int maxStrLenPixel = 0;
            for (int i = 1; i < m_ActiveRifle.DropTable.Length; i++)
            {
              Projectile.TrajectoryPoint tp = m_ActiveRifle.DropTable[i];
              float distMeters = (float)Math.Abs(tp.Position.Z - m_ActiveRifle.Position.Z);
              float dropMeters = m_ActiveRifle.Position.Y - tp.Position.Y;
              // Mils are 1000 × offset / distance; for example, 0.5 m of drop at 250 m is 2.0 mil.
              // A zero distance gives negative infinity instead of dividing by zero.
              float dropMils = distMeters != 0.0f ? 1000.0f * dropMeters / distMeters : Single.NegativeInfinity;
              // Windage is the rifle's X minus the point's X, converted to mils the same way as
              // drop.
              float windageMeters = m_ActiveRifle.Position.X - tp.Position.X;
              float windageMils = distMeters != 0.0f ? 1000.0f * windageMeters / distMeters : Single.NegativeInfinity;
              float velocityMPS = tp.Velocity.Length();
              float energyJoules = Units.ComputeKineticEnergyJoules(m_ActiveRifle.Properties.Projectile.Mass / 1000.0f, velocityMPS);
              // Fixed field widths keep the rows in columns under the header; drop and windage are
              // shown in both mils and centimetres.
              string info = String.Format("{0,6:F1} m, {1,4:F1} mil ({2,6:F1} cm), {3,4:F1} mil ({4,6:F1} cm),  {5:F0} m/s,  {6:F0} J",
                distMeters, dropMils, dropMeters * 100.0f, windageMils, windageMeters * 100.0f, velocityMPS, energyJoules);
              ddInfo[i] = info;
              // Rows turn red once the bullet has slowed below the speed of sound at the rifle's
              // altitude, but only if it started out supersonic; all other rows are light green.
              Color infoColor = supersonic && tp.Velocity.Length() < Projectile.GetSpeedOfSound(m_ActiveRifle.Altitude) ? Color.Red : Color.LightGreen;
              ddColors[i] = infoColor;
              // The widest measured row sets the width of the background box.
              Vector2 msmt = GameShell.MeasureText(info);
              if (msmt.X > maxStrLenPixel)
                maxStrLenPixel = (int)msmt.X;
            }
            // The box is 10 px wider than the widest row and 20 px tall per row plus 10; for
            // example, 11 rows give a height of 230.
            Rectangle ddBorder = new Rectangle((int)topLeftCorner.X, (int)topLeftCorner.Y, 10 + maxStrLenPixel, 10 + ddInfo.Length * 20);
            Color ddColor = Color.Beige;
            // Queued before the text so that, with deferred sorting, the rows are drawn on top of
            // it.
            GameShell.DrawRect(ddBorder, 0, ddColor, ddColor, m_SpriteBatch);
            for (int i = 0; i < ddInfo.Length; i++)
            {
              Vector2 textOrigin = topLeftCorner + new Vector2(0, i * 20);
              GameShell.DrawText(ddInfo[i], textOrigin, ddColors[i], m_SpriteBatch);
            }
          }
          else
          {
            // When the drop table is hidden, a Y-button hint is shown at the same corner instead.
            Vector2 ddHintOrigin = topLeftCorner + new Vector2(10, 10);
            // DrawButtonText returns the glyph's size, which is used to place the label 5 px to
            // the right of the glyph.
            Vector2 ddHintMsmt = GameShell.DrawButtonText(ButtonText.Buttons.Y, ddHintOrigin, GameShell.ETextJustify.LeftTop, Color.White, m_SpriteBatch);
            Vector2 textOrigin = ddHintOrigin + new Vector2(ddHintMsmt.X + 5, 0);
            GameShell.DrawJustifiedText(@"Drop Table", textOrigin, GameShell.ETextJustify.LeftTop, Color.White, m_SpriteBatch);
          }

          if (m_ShowRangeEstimator)
          {
            // Anchor sits three quarters of the way across the safe area and one fifth of the way
            // down; for a 0–1280 by 0–720 area that is (960, 144).
            Point middle = new Point()
            {
              X = (GraphicsDevice.Viewport.TitleSafeArea.Left * 1 + GraphicsDevice.Viewport.TitleSafeArea.Right * 3) / 4,
              Y = (GraphicsDevice.Viewport.TitleSafeArea.Top * 4 + GraphicsDevice.Viewport.TitleSafeArea.Bottom * 1) / 5
            };
            float reticleSizeRadians = m_RangeEstimatorReticleSizeRadians;
            float targetSizeMeters = 1.0f;
            // Small-angle range estimate: range = item size / angular size. With a 1 m item and
            // 0.005 rad this gives 200 m.
            float rangeMeters = targetSizeMeters / reticleSizeRadians;

            // The four estimator lines start 40 px above the anchor and step down 20 px each.
            Point rangeEstimatorOrigin = new Point(middle.X, middle.Y - 40);
            string estimatorHeader = "Range Estimator";
            GameShell.DrawJustifiedText(estimatorHeader, rangeEstimatorOrigin, GameShell.ETextJustify.LeftTop, Color.White, m_SpriteBatch);
            Point reticleSizeOrigin = new Point(rangeEstimatorOrigin.X, rangeEstimatorOrigin.Y + 20);
            string estimatorReticle = String.Format("Reticle Size: {0:F2} mil", 1000.0f * reticleSizeRadians);
            GameShell.DrawJustifiedText(estimatorReticle, reticleSizeOrigin, GameShell.ETextJustify.LeftTop, Color.Yellow, m_SpriteBatch);
            Point targetSizeOrigin = new Point(rangeEstimatorOrigin.X, rangeEstimatorOrigin.Y + 40);
            string estimatorTarget = String.Format("Item Size: {0:F1}m", targetSizeMeters);
            GameShell.DrawJustifiedText(estimatorTarget, targetSizeOrigin, GameShell.ETextJustify.LeftTop, Color.White, m_SpriteBatch);
            Point resultOrigin = new Point(rangeEstimatorOrigin.X, rangeEstimatorOrigin.Y + 60);
            string estimatorResult = String.Format("Distance: ~{0:F0}m", rangeMeters);
            GameShell.DrawJustifiedText(estimatorResult, resultOrigin, GameShell.ETextJustify.LeftTop, Color.White, m_SpriteBatch);
          }
        }
        else if (theGame.ActiveGame.ViewMode == ShootingRangeGame.EViewMode.BulletCam)
        {
          // bullet cam view
          if (null != m_ActiveRifle.FiredProjectile)
          {
            float actualSpeed = m_ActiveRifle.FiredProjectile.Velocity.Length();
            float actualKEJoules = Units.ComputeKineticEnergyJoules(m_ActiveRifle.FiredProjectile.Properties.Mass / 1000.0f, actualSpeed);
            // Only the speed and the energy appear in the label, on two lines.
            string projInfo = String.Format("{2:F0} m/s \n{3:F0} Joules",
              Math.Abs(m_ActiveRifle.FiredProjectile.Position.Z - m_ActiveRifle.Position.Z), m_ActiveRifle.Position.Y - m_ActiveRifle.FiredProjectile.Position.Y, actualSpeed, actualKEJoules);


            // Projects a point one bullet length behind the projectile, along its velocity, into
            // clip space. Dividing by W gives normalized device coordinates, and Y is negated
            // because screen Y grows downward.
            Matrix viewMat = theGame.ActiveGame.ViewMatrix;
            Matrix projMat = theGame.ActiveGame.ProjectionMatrixNear;
            Vector3 projPos = m_ActiveRifle.FiredProjectile.Position;
            Vector3 vNorm = Vector3.Normalize(m_ActiveRifle.FiredProjectile.Velocity);
            Vector3 cameraPos = projPos - vNorm * (m_ActiveRifle.FiredProjectile.Properties.Length);
            Vector4 labelClipPos = Vector4.Transform(cameraPos, viewMat * projMat);
            Vector2 labelLocation = new Vector2(labelClipPos.X / labelClipPos.W, -labelClipPos.Y / labelClipPos.W);
            // Maps NDC from -1..1 to pixels; for a width of 1280, an X of 0.5 becomes 0.5 × 640 +
            // 640 = 960.
            labelLocation.X *= GraphicsDevice.Viewport.Width / 2;
            labelLocation.X += GraphicsDevice.Viewport.Width / 2;
            labelLocation.Y *= GraphicsDevice.Viewport.Height / 2;
            labelLocation.Y += GraphicsDevice.Viewport.Height / 2;

            Color textColor = Color.White;
            Color lineColor = Color.Black;

            // The label is placed 200 px right of and 100 px above the safe-area bottom-left
            // corner and justified from its bottom-left.
            Vector2 textOrigin = bottomLeftCorner + new Vector2(200, -100);
            Vector2 projInfoMsmt = GameShell.DrawJustifiedText(projInfo, textOrigin, GameShell.ETextJustify.LeftBottom, textColor, m_SpriteBatch);
            // Top-middle of the label, since the label grows upward from its origin; the leader
            // line runs from here to the projected bullet point.
            Vector2 textCenter = textOrigin + new Vector2(projInfoMsmt.X/2, -projInfoMsmt.Y);
            GameShell.DrawLine(textCenter, labelLocation, 2, lineColor, GraphicsDevice, m_SpriteBatch);

            int margin = 4;
            // Outline around the label, 4 px wider on each side and exactly as tall as the text.
            Rectangle rect = new Rectangle((int)textOrigin.X - margin, (int)(textOrigin.Y - projInfoMsmt.Y), (int)projInfoMsmt.X + 2*margin, (int)projInfoMsmt.Y);
            GameShell.DrawRect(rect, 2, lineColor, new Color(1,1,1,0), m_SpriteBatch);

            // Skip hint 50 px above the bottom centre, with the glyph and the text meeting at that
            // point.
            Vector2 skipBCHintLoc = bottomCenter + new Vector2(0,-50);
            GameShell.DrawButtonText(ButtonText.Buttons.X, skipBCHintLoc, GameShell.ETextJustify.RightBottom, Color.White, m_SpriteBatch);
            GameShell.DrawJustifiedText(" Skip Slo-mo", skipBCHintLoc, GameShell.ETextJustify.LeftBottom, Color.White, m_SpriteBatch);
          }
        }
      }

      // These panels are drawn in Rifle and Invalid views even when no rifle has been set.
      if (theGame.ActiveGame.ViewMode == ShootingRangeGame.EViewMode.Invalid || theGame.ActiveGame.ViewMode == ShootingRangeGame.EViewMode.Rifle)
      {
        DrawMagazine(GraphicsDevice, m_SpriteBatch);
        DrawRifleSilhouette(GraphicsDevice, m_SpriteBatch);
        DrawWindIndicator(GraphicsDevice, m_SpriteBatch);
      }

      // The grip panel is left out in the Invalid view, unlike the panels above.
      if (theGame.ActiveGame.ViewMode == ShootingRangeGame.EViewMode.Rifle)
      {
        DrawStickGrip(GraphicsDevice, m_SpriteBatch);
      }
      // Ending the batch flushes everything queued since Begin.
      m_SpriteBatch.End();
      base.Draw(gameTime, GraphicsDevice);
    }

    /// <summary>
    /// The box is anchored 10 px in from the bottom-right of the safe area. Each slot is a
    /// cartridge width plus 2 px, so a 12 px cartridge with capacity 5 gives a width of (12 + 2) ×
    /// 5 + 1 = 71.
    /// </summary>
    private void DrawMagazine(GraphicsDevice device, SpriteBatch batch)
    {
      int margin = 2;
      int spacing = 10;
      Vector2 rtCorner = new Vector2(device.Viewport.TitleSafeArea.Right, device.Viewport.TitleSafeArea.Bottom);
      Color bkgrndColor = new Color(0, 100, 150, 255);
      int imageWidth = (m_CartridgeTex.Width + margin) * m_MagazineCapacity + 1;
      int imageHeight = margin * 2 + m_CartridgeTex.Height + 1;
      int bkgrndX = (int)rtCorner.X - (spacing + imageWidth);
      int bkgrndY = (int)rtCorner.Y - (spacing + imageHeight) + 1;
      Rectangle bkgrndRect = new Rectangle(bkgrndX, bkgrndY, imageWidth, imageHeight);
      GameShell.DrawRect(bkgrndRect, 2, bkgrndColor, Color.White * 0.5f, batch);

      Vector2 cartridgeLoc = new Vector2(bkgrndX + margin + 1, bkgrndY + margin + 1);
      // Cartridges are laid left to right from just inside the box, one per round in the magazine.
      for (int i = 0; i < m_MagazineRoundCount; ++i)
      {
        batch.Draw(m_CartridgeTex, cartridgeLoc, Color.White);
        cartridgeLoc.X += (m_CartridgeTex.Width + margin);
      }
      if (m_ChamberLoaded)
      {
        // The chambered round goes left of the box, shifted by a cartridge width plus twice the
        // margin.
        cartridgeLoc = new Vector2(bkgrndX - (2 * margin + m_CartridgeTex.Width), bkgrndY + margin + 1);
        batch.Draw(m_CartridgeTex, cartridgeLoc, Color.White);
      }
    }

    /// <summary>
    /// Shows nothing on Beginner difficulty; the tip line is hidden on Medium and Hard as well.
    /// </summary>
    private void DrawStickGrip(GraphicsDevice device, SpriteBatch batch)
    {
      GameShell theGame = GameShell.GetTheGame();
      bool beginner = theGame.ActiveGame.GameDifficulty == ShootingRangeGame.EGameDifficulty.Beginner;
      bool hideTips = theGame.ActiveGame.GameDifficulty == ShootingRangeGame.EGameDifficulty.Hard || theGame.ActiveGame.GameDifficulty == ShootingRangeGame.EGameDifficulty.Medium;
      if (!beginner)
      {
        // stick grip state
        Vector2 botRightCorner = new Vector2(device.Viewport.TitleSafeArea.Right, device.Viewport.TitleSafeArea.Bottom);
        // Panel origin is 200 px left of and 250 px above the bottom-right of the safe area.
        Vector2 stickGripLoc = botRightCorner + new Vector2(-200, -250);
        Vector2 textOrigin = stickGripLoc;
        // Handedness picks the thumbstick whose glyph is shown and whose name appears in the text.
        ButtonText.Buttons gripButton = m_RifleInput.Handedness == RifleInput.EHandedness.RightHanded ? ButtonText.Buttons.RightThumbstick :  ButtonText.Buttons.LeftThumbstick;
        Vector2 buttonMsmt = GameShell.DrawButtonText(gripButton, textOrigin, GameShell.ETextJustify.LeftTop, Color.White, batch);
        textOrigin += new Vector2(buttonMsmt.X, 0);
        // Grip image is tinted with the colour set through SetGripStickColor and placed just right
        // of the glyph.
        batch.Draw(m_StickGripTex, textOrigin, m_GripStickColor);

        float triggerPos;
        float triggerVel;
        float triggerAcc;
        bool stickPressed;
        Vector2 stickPos;
        Vector2 stickVel;
        // Of the latest input sample, only stick position and velocity are used here.
        m_RifleInput.GetLatestData(out triggerPos, out triggerVel, out triggerAcc, out stickPressed, out stickPos, out stickVel);

        string gripHandText = "";
        Color stickColor = Color.Red;
        // Stick deflection inside the sweet-spot band between GripStickSweetSpotMin and
        // GripStickSweetSpotMax is shown green; outside that band, either way, it is khaki.
        if (stickPos.Length() < RifleInput.GripStickSweetSpotMin)
        {
          // too close to dead center
          stickColor = Color.Khaki;
          gripHandText += " too close to center";
        }
        else if (stickPos.Length() > RifleInput.GripStickSweetSpotMax)
        {
          stickColor = Color.Khaki;
          gripHandText += " too close to edge";
        }
        else
        {
          stickColor = Color.Green;
          gripHandText += " positioned correctly";
        }

        // Stick speed above 0.1 marks the grip unstable, turning green into blue; khaki stays
        // khaki.
        if (stickVel.Length() > 0.1f)
        {
          if (stickColor == Color.Green)
            stickColor = Color.Blue;
          gripHandText += "\n unstable";
        }
        else
          gripHandText += "\n stable";

        string stickHandText = m_RifleInput.Handedness == RifleInput.EHandedness.RightHanded ? "Right stick" : "Left stick";
        Vector2 textJustify = stickGripLoc + new Vector2(-60, -20);
        // The result reads, for example, "Right stick is:\n positioned correctly\n stable".
        gripHandText = stickHandText + " is:\n" + gripHandText;
        Vector2 handMsmt = GameShell.DrawJustifiedText(gripHandText, textJustify, GameShell.ETextJustify.LeftBottom, stickColor, batch);

        if (!hideTips)
        {
          string hintText = "Tip: Hold the " + stickHandText + " stable\n and pull the trigger slowly";
          Vector2 hintMsmt = GameShell.MeasureText(hintText);
          // The tip is moved up by the status height, the tip height and 10 px more, and 10 px
          // left, so it ends 10 px above the status text.
          Vector2 hintOrigin = textJustify + new Vector2(-10, -(handMsmt.Y+hintMsmt.Y+10));
          GameShell.DrawJustifiedText(hintText, hintOrigin, GameShell.ETextJustify.LeftTop, Color.White, batch);
        }
      }
    }

    /// <summary>
    /// The silhouette sits on the bottom edge of the safe area. The rifle name is bottom-justified
    /// 20 px right of the image's top-left corner and 20 px below it.
    /// </summary>
    private void DrawRifleSilhouette(GraphicsDevice device, SpriteBatch batch)
    {
      Vector2 botLeftCorner = new Vector2(device.Viewport.TitleSafeArea.Left, device.Viewport.TitleSafeArea.Bottom);

      if (null != m_RifleSilhouetteTex && null != m_ActiveRifle)
      {
        Vector2 silhouetteImageLoc = botLeftCorner + new Vector2(0, -m_RifleSilhouetteTex.Height);
        batch.Draw(m_RifleSilhouetteTex, silhouetteImageLoc, Color.White);
        Vector2 silhouetteTextLoc = silhouetteImageLoc + new Vector2(20,20);
        GameShell.DrawJustifiedText(m_ActiveRifle.Properties.Name, silhouetteTextLoc, GameShell.ETextJustify.LeftBottom, Color.White, batch);
      }
    }

    private void DrawWindIndicator(GraphicsDevice device, SpriteBatch batch)
    {
      // indicator of wind
      float windSpeed = Math.Abs(m_WindVelocity.X);
      // No wind, meaning zero X, draws nothing at all.
      if (windSpeed > 0)
      {
        Vector2 botLeftCorner = new Vector2(device.Viewport.TitleSafeArea.Left, device.Viewport.TitleSafeArea.Bottom);

        // Stacks the indicator above the silhouette: its height plus 40 px, plus the silhouette
        // height when a silhouette exists.
        float indicatorPadding = m_WindIndicatorTex.Height + 40;
        if (null != m_RifleSilhouetteTex)
          indicatorPadding += m_RifleSilhouetteTex.Height;

        Vector2 windIndicatorLoc = botLeftCorner + new Vector2(20, -indicatorPadding);
        // Negative X flips the arrow horizontally and labels the wind as coming from the right.
        bool requiresFlip = m_WindVelocity.X < 0;
        SpriteEffects flipMode = requiresFlip ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
        batch.Draw(m_WindIndicatorTex, windIndicatorLoc, null, Color.White, 0, Vector2.Zero, Vector2.One, flipMode, 0);

        string windText = String.Format("Wind: {0:F0} m/s from {1}", windSpeed, requiresFlip ? "right" : "left");
        GameShell.DrawJustifiedText(windText, windIndicatorLoc, GameShell.ETextJustify.LeftBottom, Color.White, batch);
      }
    }

    #region Data Accessors
    /// <summary>
    /// Used by Draw every frame; the silhouette is chosen only in LoadContent, so a rifle set
    /// afterward keeps the old silhouette.
    /// </summary>
    public void SetRifle(Rifle rifle)
    {
      m_ActiveRifle = rifle;
    }

    public void SetRifleInput(RifleInput input)
    {
      m_RifleInput = input;
    }

    public void SetTarget(Target target)
    {
      m_ActiveTarget = target;
    }

    public void SetWindVelocity(Vector3 windVelocity)
    {
      m_WindVelocity = windVelocity;
    }

    public void SetFOV(float radians)
    {
      m_FOV = radians;
    }

    /// <summary>
    /// Capacity sets the box width, count the cartridges drawn inside it, and loaded the extra
    /// chambered cartridge.
    /// </summary>
    public void SetMagazine(int capacity, int count, bool loaded)
    {
      m_MagazineCapacity = capacity;
      m_MagazineRoundCount = count;
      m_ChamberLoaded = loaded;
    }

    public void SetGripStickColor(Color color)
    {
      m_GripStickColor = color;
    }

    public void ShowDropTable(bool show)
    {
      m_ShowDropTable = show;
    }

    /// <summary>
    /// Also replaces the reticle size when hiding the estimator, and the new size can be read back
    /// through RangeEstimatorReticleSizeRadians.
    /// </summary>
    public void ShowRangeEstimator(bool show, float reticleSizeRadians)
    {
      m_ShowRangeEstimator = show;
      m_RangeEstimatorReticleSizeRadians = reticleSizeRadians;
    }

    /// <summary>
    /// Replaces any earlier callback; passing null stops Draw from calling one.
    /// </summary>
    public void SetGameDrawCallback(HUDDrawCallback callback)
    {
      m_DrawCallback = callback;
    }
    #endregion
  }
}
