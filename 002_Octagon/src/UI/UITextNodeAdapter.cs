/*
 * Draws the adapter's Text with the UI data's font at Position, using the adapter's rotation,
 * origin, scale and priority; nothing is drawn when Text is null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;

namespace OctagonLibrary.UI{
public class UITextNodeAdapter : UINodeAdapter{
	public UITextNodeAdapter( NodeData node ) : base( node ){

	}

	public override void Reset(){
		base.Reset();
	}

	public override void Update(GameTime gametime){
		base.Update(gametime);

		// タイムライン情報を持たない場合は、
		// タイムラインを通してColor情報が更新されないので、
		// ここでUIに保存されているColor情報をもとに
		// 再計算をして更新をする
		if( TimeLine == null ){
			// Without a timeline, each channel of the node color is multiplied by the adapter's
			// Color over 255, e.g. 255 and 128 give 128.
			TextNode this_node = (TextNode)NodeData;
			// 色の書きかえ（手計算でやる）
			byte r = (byte)(this_node.Color.R * (Color.R / 255f));
			byte g = (byte)(this_node.Color.G * (Color.G / 255f));
			byte b = (byte)(this_node.Color.B * (Color.B / 255f));
			byte a = (byte)(this_node.Color.A * (Color.A / 255f));
			DrawColor = new Color(r,g,b,a);
		}

	}

	public override void Draw( GameTime gametime, SpriteBatch sprite ){
		if( this.Text != null ){
			sprite.DrawString(
				NodeData.UIData.Font,
				this.Text,
				this.Position,
				this.DrawColor,
				this.Angle,
				this.Origin,
				this.Scale,
				SpriteEffects.None,
				this.Priority
			);
		}
		base.Draw( gametime, sprite );
	}
}
}
