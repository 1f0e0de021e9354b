/*
 * Window is a Task that loads a font, a sprite batch and a blank texture from the game's shared
 * content when constructed, but its Update and Draw do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OctagonLibrary;
using OctagonLibrary.UI;

namespace Octagon
{
	public class Window : Task
	{
		SpriteBatch spriteBatch;
		SpriteFont font;
		Texture2D blankTexture;

		public Window()
		{
			font = GameMain.Instance.Content.Load<SpriteFont>("ComicSans");
			spriteBatch = new SpriteBatch(GameMain.Instance.GraphicsDevice);
			blankTexture = GameMain.Instance.Content.Load<Texture2D>("blank");
		}
		public override void Update(GameTime gameTime)
		{
			
		}

		public override void Draw(GameTime gameTime)
		{
		}
	}

	/// <summary>
	/// DialogBox adds no behavior; both of its overrides forward to Window.
	/// </summary>
	public class DialogBox : Window
	{
		public DialogBox()
			: base()
		{ }

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}
	}
}
