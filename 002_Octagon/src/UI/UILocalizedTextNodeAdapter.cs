/*
 * Shows a text looked up by id in the UI data's text table, wrapped to the node's width and
 * aligned inside the node's size. The constructor and SetText store the id in Text and rebuild the
 * line list. Update recomputes the draw color when there is no timeline. Draw measures each stored
 * line, places it by the node's arrangement and moves down by the font's line spacing for each
 * line.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;

namespace OctagonLibrary.UI{
	public class UILocalizedTextNodeAdapter : UINodeAdapter{
		private bool isNeedUpdate = false;
		Texture2D Texttexture;
		private System.Collections.Generic.List<System.Text.StringBuilder> TextList = new System.Collections.Generic.List<System.Text.StringBuilder>();

		public UILocalizedTextNodeAdapter( NodeData node ) : base( node ){
			this.Text = node.Text;
			CreateStringList();
		}

		private void CreateStringList(){

			LocalizedTextNode this_node = (LocalizedTextNode) NodeData;

			TextList.Clear();

			var font = NodeData.UIData.TextList.Font;
			string text;
			NodeData.UIData.TextList.TryGetValue( this.Text, out text );

			// A missing or empty entry for the id throws, so an unknown id fails at construction
			// or in SetText.
			if( string.IsNullOrEmpty(text) ){
				throw new InvalidOperationException("id;"+this.Text+"が見つかりません" );
			}

			// 文字数が長いとき
			// 表示幅を超える分は行を分けて格納する
			Vector2 text_size = font.MeasureString(text);

			// Wrapping runs only when the whole text is wider than Size.X. Otherwise the text
			// becomes one line, even if it holds newlines.
			if( this_node.Size.X < text_size.X ){
				System.Text.StringBuilder buffer = new System.Text.StringBuilder();
				for( int index = 0 ; index < text.Length ; index++ ){
					buffer.Append( text[index] );
					Vector2 line_size = font.MeasureString(buffer);
					// 区切り文字の直後なら次の単語の幅も足して判定する
					if( index >= 1 && text[index-1] != '\n' && IsDelimitation( text[index-1] ) ){
						var size = CheckWordSize( text, index+1 );
						if( size.X < this_node.Size.X ){
							line_size.X += size.X;
						}
					}
					// The character that overflowed, or the newline, is cut off the finished line.
					// It starts the next line unless it is a newline or a space.
					if( line_size.X > this_node.Size.X || text[index] == '\n' ){
						buffer.Remove(buffer.Length-1,1);
						TextList.Add( buffer );
						buffer = new System.Text.StringBuilder();

						if( text[index] != '\n' && text[index] != ' ' && text[index] != '　'){
							buffer.Append( text[index] );
						}
					}
				}
				if( buffer.Length > 0 ){
					TextList.Add( buffer );
				}
			}else{
				System.Text.StringBuilder buffer = new System.Text.StringBuilder( text );
				TextList.Add( buffer );
			}
		}

		public override void Reset(){
			base.Reset();
		}

		protected override void Dispose (bool disposing){
			base.Dispose (disposing);
		}

		public override void Update( GameTime gametime ){
			base.Update(gametime);

			if (isNeedUpdate){
				CreateStringList();
			}

			// タイムライン情報を持たない場合は、
			// タイムラインを通してColor情報が更新されないので、
			// ここでUIに保存されているColor情報をもとに
			// 再計算をして更新をする
			if( TimeLine == null ){
				LocalizedTextNode this_node = (LocalizedTextNode)NodeData;
				// Each channel of the node's color is scaled by the adapter's Color, e.g. R 200
				// with Color.R 128 gives 100.
				byte r = (byte)(this_node.Color.R * (Color.R / 255f));
				byte g = (byte)(this_node.Color.G * (Color.G / 255f));
				byte b = (byte)(this_node.Color.B * (Color.B / 255f));
				byte a = (byte)(this_node.Color.A * (Color.A / 255f));
				DrawColor = new Color(r,g,b,a);
			}

		}

		public override void Draw( GameTime gametime, SpriteBatch sprite ){
			if ( TextList.Count > 0 ){
				float offset_y = 0.0f;
				foreach( var text in TextList ){
					LocalizedTextNode this_node = (LocalizedTextNode)NodeData;
					// 表示される文字サイズ
					Vector2 string_size = NodeData.UIData.TextList.Font.MeasureString(text);
					Vector2 pos         = this.Position;
					Vector2 origin      = this.Origin;

					// Center puts pos at the middle of the width and the origin at half the line's
					// width, and Right shifts by the leftover width. Vertical alignment uses each
					// line's own height, and offset_y then stacks later lines below the first.
					switch( this_node.RowArrangement ){
					case UIRowArrangementType.Center:
						pos.X    += this_node.Size.X / 2;
						origin.X =  (string_size.X / 2);
					break;
					case UIRowArrangementType.Right:
						pos.X    += this_node.Size.X - string_size.X;
					break;
					}
					switch( this_node.ColumnArrangement ){
					case UIColumnArrangementType.Center:
						pos.Y    += this_node.Size.Y / 2 - string_size.Y / 2;
						origin.Y =  (string_size.Y / 2);
					break;
					case UIColumnArrangementType.Buttom:
						pos.Y    += this_node.Size.Y - string_size.Y;
					break;
					}
					pos.Y += offset_y;

					sprite.DrawString(
						this.NodeData.UIData.TextList.Font, 
						text,
						pos,
						this.DrawColor,
						this.Angle, 
						origin, 
						this.Scale, 
						SpriteEffects.None, 
						this.Priority
					);
					offset_y += this.NodeData.UIData.TextList.Font.LineSpacing * Scale.Y;
				}
			} 
			base.Draw( gametime, sprite );

		}

		// UILocalizedTextの文字列を変更する
		public void SetText( string text ){
			this.Text = text;
			CreateStringList();
		}

		/// <summary>
		/// Measures the word that starts at start, up to the next delimiter; an empty word gives a
		/// zero size.
		/// </summary>
		private Vector2 CheckWordSize( string text, int start ){
			string word = "";
			Vector2 size = new Vector2();
			for( int index = start ; index < text.Length ; index++ ){
				var c = text[index];
				if( IsDelimitation(c) ){
					break;
				}else{
					word = word + c;
				}
			}
			if( !string.IsNullOrEmpty(word) ){
				size = this.NodeData.UIData.TextList.Font.MeasureString( word );
			}
			return size;
		}
		// 区切り文字の定義
		private bool IsDelimitation( char c ){
			switch( c ){
			case ' ':
			case '　':
			case ',':
			case '.':
			case '、':
			case '。':
			case '\n':
				return true;
			}
			return false;
		}
	}
}
