/*
 * Draws a part as a nine-slice panel: when enlarged, the four corners keep their pixel size, the
 * edges stretch along one axis and the center stretches along both. The constructor resolves the
 * node's part. Update cuts the part's CutRectangle into nine source rectangles from the node's
 * four offsets, then lays out nine matching destination rectangles from Position, Origin and
 * Scale. Draw sends each pair to the sprite batch and leaves out the center when NoCenter is set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;

namespace OctagonLibrary.UI{
public class UINineGridNodeAdapter : UINodeAdapter{

	/// <summary>
	/// Source slices within the texture, named by column (left, center, right) and then row (top,
	/// center, bottom).
	/// </summary>
	private Rectangle LTRect;
	private Rectangle CTRect;
	private Rectangle RTRect;
	private Rectangle LCRect;
	private Rectangle CCRect;
	private Rectangle RCRect;
	private Rectangle LBRect;
	private Rectangle CBRect;
	private Rectangle RBRect;

	/// <summary>
	/// Screen rectangles, each matching the source slice of the same name above.
	/// </summary>
	private Rectangle LTDstRect;
	private Rectangle CTDstRect;
	private Rectangle RTDstRect;
	private Rectangle LCDstRect;
	private Rectangle CCDstRect;
	private Rectangle RCDstRect;
	private Rectangle LBDstRect;
	private Rectangle CBDstRect;
	private Rectangle RBDstRect;

	private PartsData partsdata;
	public PartsData PartsData{
		get{ return partsdata; }
	}

	public UINineGridNodeAdapter( NodeData node ) : base( node ){
		NineGridNode this_node = (NineGridNode)node;
		var parts = this_node.Parts;

		// A null Parts key throws. A key that is absent from the parts table only leaves partsdata
		// null, so Update returns after base.Update and Draw draws nothing.
		if( parts == null ){
			throw new Exception("シーン(" + node.Name + ")に指定しているパーツが見つかりません。" );
		}

		if( this_node.UIData.Parts.ContainsKey( parts ) ){
			this.partsdata = this_node.UIData.Parts[parts];
		}
	}

	public override void Reset(){
		base.Reset();
	}

	public override void Update( GameTime gametime ){
		base.Update(gametime);
		if( partsdata == null ){
			return;
		}
		NineGridNode this_node = (NineGridNode)NodeData;

		// デフォルトで入るところ
		int part_width = this.PartsData.CutRectangle.Width;
		int part_height = this.PartsData.CutRectangle.Height;
		int part_x = this.PartsData.CutRectangle.X;
		// Example: CutRectangle (0,0,30,30) with every offset 10 gives 10x10 slices at x 0, 10, 20
		// and y 0, 10, 20.
		int c_x = part_x + this_node.LeftOffset;
		int r_x = part_x + (part_width - this_node.RightOffset);
		int part_y = this.PartsData.CutRectangle.Y;
		int c_y = part_y + this_node.TopOffset;
		int b_y = part_y + (part_height - this_node.BottomOffset);
		int l_width = this_node.LeftOffset;
		int c_width = part_width - (this_node.LeftOffset + this_node.RightOffset);
		int r_width = this_node.RightOffset;
		int t_height = this_node.TopOffset;
		int c_height = part_height - (this_node.TopOffset + this_node.BottomOffset);
		int b_height = this_node.BottomOffset;

		this.LTRect = new Rectangle( part_x, part_y, l_width, t_height );
		this.CTRect = new Rectangle( c_x, part_y, c_width, t_height );
		this.RTRect = new Rectangle( r_x, part_y, r_width, t_height );
		this.LCRect = new Rectangle( part_x, c_y, l_width, c_height );
		this.CCRect = new Rectangle( c_x, c_y, c_width, c_height );
		this.RCRect = new Rectangle( r_x, c_y, r_width, c_height );
		this.LBRect = new Rectangle( part_x, b_y, l_width, b_height );
		this.CBRect = new Rectangle( c_x, b_y, c_width, b_height );
		this.RBRect = new Rectangle( r_x, b_y, r_width, b_height );

		// 画像のサイズを揃える
		if( Scale.X < 1.0f ){
			// Below a scale of 1 the corners and edges shrink too, so the panel scales as a whole.
			// At a scale of 1 or more they keep their size.
			l_width = (int)(l_width * Scale.X);
			r_width = (int)(r_width * Scale.X);
		}
		if( Scale.Y < 1.0f ){
			t_height = (int)(t_height * Scale.Y);
			b_height = (int)(b_height * Scale.Y);
		}

		// 位置情報の計算
		var origin = Origin * Scale;
		int destx  = (int)(Position.X - origin.X);
		int desty  = (int)(Position.Y - origin.Y);

		if( Scale.X >= 1.0f ){
			// When enlarged, the left column is pushed right by l_width*(Scale.X-1), and the top
			// row is pushed down the same way. With the example at Scale 2, Position (100,100) and
			// a zero Origin, destx is 110, the center spans 120 to 140 and the right corner ends
			// at 150.
			destx  += (int)(l_width * Scale.X - l_width);
		}
		if( Scale.Y >= 1.0f ){
			desty  += (int)(t_height * Scale.Y - t_height);
		}

		// The right and bottom strips start after the scaled center, so at Scale 0.5 the example
		// lays out 5+5+5 = 15 pixels from x 100.
		int dest_c_x = destx + l_width;
		int dest_r_x = (int)(dest_c_x + c_width * Scale.X);
		int dest_c_y = desty + t_height;
		int dest_b_y = (int)(dest_c_y + c_height * Scale.Y);

		this.LTDstRect = new Rectangle( destx, desty, l_width, t_height );
		this.CTDstRect = new Rectangle( dest_c_x, desty, (int)(c_width * Scale.X), t_height );
		this.RTDstRect = new Rectangle( dest_r_x, desty, r_width, t_height );
		this.LCDstRect = new Rectangle( destx, dest_c_y, l_width, (int)(c_height * Scale.Y) );
		this.CCDstRect = new Rectangle( dest_c_x, dest_c_y, (int)(c_width * Scale.X), (int)(c_height * Scale.Y) );
		this.RCDstRect = new Rectangle( dest_r_x, dest_c_y, r_width, (int)(c_height * Scale.Y) );
		this.LBDstRect = new Rectangle( destx, dest_b_y, l_width, b_height );
		this.CBDstRect = new Rectangle( dest_c_x, dest_b_y, (int)(c_width * Scale.X), b_height );
		this.RBDstRect = new Rectangle( dest_r_x, dest_b_y, r_width, b_height ); 
	}

	public override void Draw( GameTime gametime, SpriteBatch sprite ){
		NineGridNode this_node = (NineGridNode)NodeData;
		if( Visible && partsdata != null ){
			var texture = partsdata.GetTexture();
			// Every slice uses Vector2.Zero as its origin, so Angle rotates each slice about its
			// own top-left corner.
			sprite.Draw( texture, this.LTDstRect, this.LTRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			sprite.Draw( texture, this.CTDstRect, this.CTRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			sprite.Draw( texture, this.RTDstRect, this.RTRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			sprite.Draw( texture, this.LCDstRect, this.LCRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			sprite.Draw( texture, this.RCDstRect, this.RCRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			sprite.Draw( texture, this.LBDstRect, this.LBRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			sprite.Draw( texture, this.CBDstRect, this.CBRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			sprite.Draw( texture, this.RBDstRect, this.RBRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			if( this_node.NoCenter != true ){
				sprite.Draw( texture, this.CCDstRect, this.CCRect, this.DrawColor, this.Angle, Vector2.Zero, SpriteEffects.None, Priority );
			}
			base.Draw( gametime, sprite );
		}
	}
}
}
