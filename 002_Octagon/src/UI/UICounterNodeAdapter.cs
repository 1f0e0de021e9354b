/*
 * Draws an integer Value as a row of digit images, one slot per digit of the node's Digit count.
 * The constructor builds the node's skin and fetches the image part of each child node "0" to "9"
 * into an array indexed by digit. Draw walks the value from its top place down, picks each slot's
 * part from that array and steps right by the width of the "0" part.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;

namespace OctagonLibrary.UI{
/// <summary>
/// UIカウンタ
/// 
/// 【カウンタのパーツ分割について】
/// 	
/// 	・CounterNode対象カウンタオブジェクト
/// 	  　└SkinNode対象パーツグループ
/// 	  　　├ImageNode対象パーツNo.1
/// 	  　　├ImageNode対象パーツNo.2
/// 	  　　├ImageNode対象パーツNo.3
/// 	  　　├ImageNode対象パーツNo.4
/// 	  　　　：
/// 			└ImageNode対象パーツNo.10
/// 	
/// </summary>
public class UICounterNodeAdapter : UINodeAdapter{

	PartsData[] numberparts;

	SkinData skindata;
	public PartsData[] NumberParts{
		get{ return numberparts; }
	}
	public SkinData SkinData{
		get{ return skindata; }
	}

	public UICounterNodeAdapter( NodeData node ) : base( node ){

		CounterNode this_node = (CounterNode)node;

		var skindataname = this_node.Skins;

		if( this_node.UIData.Skins.ContainsKey( skindataname ) ){
			skindata = this_node.UIData.Skins[skindataname];
		}
		skindata.BuildDrawable();

		//skindataのうち"0"～"9"のパーツをNumberPartsに格納
		numberparts = new PartsData[10];
		numberparts[0] = GetNumberParts( "0" );
		numberparts[1] = GetNumberParts( "1" );
		numberparts[2] = GetNumberParts( "2" );
		numberparts[3] = GetNumberParts( "3" );
		numberparts[4] = GetNumberParts( "4" );
		numberparts[5] = GetNumberParts( "5" );
		numberparts[6] = GetNumberParts( "6" );
		numberparts[7] = GetNumberParts( "7" );
		numberparts[8] = GetNumberParts( "8" );
		numberparts[9] = GetNumberParts( "9" );
		}
		
		// 名前ごと（今回は0～9）のパーツを持ってくる
		private PartsData GetNumberParts(string id){

			try
			{
				// Any lookup or cast failure here becomes one exception that names the digit id.
				ImageNode imgnode = (ImageNode)this.skindata.NodeDic[id];
				return imgnode.UIData.Parts[imgnode.Parts];
			}
			catch
			{
				throw new Exception("数字パーツ[" + id +"]が見つかりませんでした");
			}
		}

	public override void Reset(){
		base.Reset();
	}
	public override void Update( GameTime gametime ){

		base.Update(gametime);
	}

	public override void Draw( GameTime gametime, SpriteBatch sprite ){

		CounterNode node = (CounterNode)NodeData;

		// パーツの幅分ずらして文字列を表示する
		int width   = NumberParts[0].CutRectangle.Width;
		int value   = (int)this.Value;
		int place_value = 1;
		bool draw_zero = node.ZeroSet;

		// place_valueは最上位の桁にあたる「10^(桁数-1)」
		// 上の桁から順番に数字を取り出していく
		// ZeroSetがfalseなら上位の0は表示しない（最後の1桁は必ず表示）
		for( int i = 0; i < node.Digit-1; i++ ){
			// place_value ends as 10^(Digit-1), e.g. 1000 for Digit 4.
			place_value *= 10;
		}

		for( int i = 0; i < node.Digit; i++ ){

			// 桁数分だけ繰り返す
			if( value < 0 ){
				value = 0;
			}

			// place_valueで除算しているのは配列のインデックス番号にするためです
			// NumberParts配列の中身は0～9の数字
			int index  = Math.Min( value / place_value, 9 );

			// index was clamped to 9, so a value too large for the slots shows as all nines: Digit
			// 4 and 12345 give 9 on every pass (12345→3345→2445→2355), drawing 9999.
			PartsData parts = NumberParts[index];

			// Leading zeros are left blank until a nonzero digit appears, unless ZeroSet is on,
			// and the last slot always draws. Digit 4 and 305 leave slot 0 empty and draw 305 in
			// slots 1 to 3.
			if( index != 0 || draw_zero || (i + 1) == node.Digit ){

				Vector2 pos 
					= new Vector2(
						Position.X + i * width,Position.Y
					);

				sprite.Draw(
					parts.GetTexture(), pos, parts.CutRectangle, DrawColor
				);

				draw_zero = true;
			}
			value   -= index * place_value;
			place_value /= 10;

		}

		base.Draw( gametime, sprite );
	}
}
}
