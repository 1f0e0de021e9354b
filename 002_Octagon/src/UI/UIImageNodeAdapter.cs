/*
 * Draws one image part from the UI data's parts table, cropped and flipped by the node's settings.
 * The constructor resolves the node's Parts key to a PartsData and leaves it null when the key is
 * missing. Update computes the source rectangle, the scaled destination rectangle and the flip
 * each frame. Draw only uses those results, so it relies on Update having run first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;

namespace OctagonLibrary.UI{
/// <summary>
/// UIイメージ
/// </summary>
public class UIImageNodeAdapter : UINodeAdapter{
	protected PartsData partsdata;

	protected Rectangle baserect;
	protected Rectangle destbaserect;
	protected Rectangle srcrect;
	protected Rectangle dstrect;

	protected SpriteEffects flip;

	public PartsData PartsData{
		get{ return partsdata; }
	}
	public Rectangle BaseRect{
		get{ return baserect; }
		set{ baserect = value; }
	}
	public Rectangle DestBaseRect{
		get{ return destbaserect; }
		set{ destbaserect = value;}
	}
	public Rectangle SrcRect{
		get{ return srcrect; }
	}
	public Rectangle DstRect{
		get{ return dstrect; }
	}
	public SpriteEffects Flip{
		get{ return flip; }
	}
	
	public UIImageNodeAdapter( NodeData node ) : base( node ){
		ImageNode this_node = (ImageNode)node;

		var parts = this_node.Parts;

		destbaserect = this_node.Rectangle;

		if( parts != null ){
			if( this_node.UIData.Parts.ContainsKey( parts ) ){
				partsdata = this_node.UIData.Parts[parts];
			}
		}
	}

	public override void Reset(){
		base.Reset();
	}
	public override void Update( GameTime gametime ){

		ImageNode this_node = (ImageNode)NodeData;

		// Each frame starts from the node's rectangle, and baserect takes whatever DrawRect holds
		// after base.Update.
		DrawRect = destbaserect;

		base.Update(gametime);


		// 画像の反転
		baserect = DrawRect;

		// Horizontal flip wins when both flip flags are set.
		if( this_node.FlipHorizontally ){
			flip = SpriteEffects.FlipHorizontally;
		}else if( this_node.FlipVertically ){
			flip = SpriteEffects.FlipVertically;
		}else{
			flip = SpriteEffects.None;
		}

		// Without a part, only the flip is updated. Otherwise Fit uses the whole part, and any
		// other fill crops from the part's corner by baserect: part (100,50,64,64) and baserect
		// (8,4,32,16) give srcrect (108,54,32,16).
		if( partsdata == null ){
			return;
		}
		// クリッピングの設定をするフェイズ
		if( this_node.Fill == ImgeFillType.Fit ){
			// パーツ全体を使う
			srcrect = partsdata.CutRectangle;
		}else{
			// 表示範囲で切り出す
			srcrect.X      = partsdata.CutRectangle.X + baserect.X;
			srcrect.Y      = partsdata.CutRectangle.Y + baserect.Y;
			srcrect.Width  = baserect.Width;
			srcrect.Height = baserect.Height;
		}

		// Continuing that example with Position (200,100) and Scale (2,1), dstrect is
		// (208,104,64,16).
		dstrect.X      = (int)this.Position.X + baserect.X;
		dstrect.Y      = (int)this.Position.Y + baserect.Y;
		dstrect.Width  = (int)(baserect.Width  * Scale.X);
		dstrect.Height = (int)(baserect.Height * Scale.Y);

		// 反転時の描画位置の補正
		if ( Flip == SpriteEffects.FlipHorizontally){
			dstrect.X = dstrect.X + (partsdata.CutRectangle.Width  - dstrect.Width);
		}else if( Flip == SpriteEffects.FlipVertically ){
			dstrect.Y = dstrect.Y + dstrect.Height;
		}

	}

	public override void Draw( GameTime gametime, SpriteBatch sprite ){
		if( Visible && partsdata != null ){
			var texture = partsdata.GetTexture();
			sprite.Draw( texture, dstrect, srcrect, DrawColor, Angle, Origin, Flip, Priority );
			base.Draw( gametime, sprite );
		}
	}
}
}
