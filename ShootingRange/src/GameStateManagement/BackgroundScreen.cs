/*
 * Fills the whole viewport with the title texture behind the menu screens. Its brightness follows
 * the transition alpha, so it fades in from black and back out. It owns a ContentManager rooted at
 * "Content", so unloading releases only this screen's texture.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using BulletEngine;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// The background screen sits behind all the other menu screens.
    /// </summary>
	class BackgroundScreen : GameScreen
	{
		/// <summary>
		/// Created lazily in LoadContent, so a repeated load reuses the same manager.
		/// </summary>
		ContentManager content;
		Texture2D backgroundTexture;

		/// <summary>
		/// Create new background
		/// </summary>
		public BackgroundScreen()
		{
			// need to update during transitions
			TransitionOnTime = TimeSpan.FromSeconds(0.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);
		}

		/// <summary>
		/// Load content
		/// </summary>
		public override void LoadContent()
		{
			if (content == null)
				content = new ContentManager(ScreenManager.Game.Services, "Content");

			backgroundTexture = content.Load<Texture2D>(@"Texture/TitleScreen");
		}

		/// <summary>
		/// Unload content
		/// </summary>
		public override void UnloadContent()
		{
			// Releases everything this screen's manager loaded, including backgroundTexture.
			content.Unload();

		}
		/// <summary>
		/// Update the background screen. Unlike most screens, this should not
		/// transition off even if it has been covered by another screen: it is
		/// supposed to be covered, after all! This overload forces the
		/// coveredByOtherScreen parameter to false in order to stop the base
		/// Update method wanting to transition off.
		/// </summary>
		public override void Update(DualGameTime gameTime,
									   bool otherScreenHasFocus,
									   bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, false);
		}

		/// <summary>
		/// Update the draw of background screen
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Draw(DualGameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

			// Stretch the background over the whole viewport
			Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;
			Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
			// The same byte goes into all three colour channels, so 0 draws black and 255 draws
			// the texture unchanged.
			Byte fade = TransitionAlpha;

			// Draw background
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
			spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));
			spriteBatch.End();
		}
	}
}
