/*
 * Presents a skin as a nested scene. The node names a skin in the UI data, and the constructor
 * builds that skin's drawable nodes as child adapters with this adapter as their root. It then
 * handles focus events by switching to named frames. Update runs InternalUpdate before the base
 * update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;

namespace OctagonLibrary.UI{
public class UISkinNodeAdapter : UISceneAdapter{
	//UISkinNodeの時だけ使う
	SkinData skindata;
	public SkinData SkinData{
		get{ return skindata; }
	}
	public UISkinNodeAdapter( NodeData node ) : base( node ){
		SkinNode this_node = (SkinNode)node;
		var key = this_node.Skins;
		// An unknown skin key returns early, leaving skindata null with no children and no event
		// handler.
		if( !node.UIData.Skins.ContainsKey( key ) ){
			return ;
		}
		skindata = node.UIData.Skins[key];
		Root = this;

		framelist = skindata.NamedFrame;
		skindata.BuildDrawable();
		CreateNodeAdapter( skindata.DrawNodes, skindata );

		Event += SkinEvent;

		//Parts要素が指定されている場合は子ノードにParts情報を渡す
		if( this_node.Parts != null && this.NodeAdapters.Length > 0 ){
			foreach( var n in this.NodeAdapters ){
				if( n.GetType() == typeof(UIImagePresenterNodeAdapter) ){
					//Parts情報の注入
					var adapter = (UIImagePresenterNodeAdapter)n;
					adapter.SetParts( this_node.Parts );
				}else if( n.GetType() == typeof(UILocalizedTextNodeAdapter) ){
					//Parts情報の注入
					var adapter = (UILocalizedTextNodeAdapter)n;
					adapter.SetText( this_node.Parts );
				}
			}
		}
	}

	public override void Reset(){
		base.Reset();
	}

	public override void Update( GameTime gametime ){

		InternalUpdate( gametime );

		base.Update(gametime);
	}


	public override void Draw( GameTime gametime, SpriteBatch sprite ){

		base.Draw( gametime, sprite );
	}

	public void SkinEvent( object sender, UINodeAdapter target, ref UIEventArg arg  ){

		// Gaining focus falls back from the "InFocus" frame to "Focus", and losing focus falls
		// back from "OutFocus" to "Normal". Either way the event is marked processed.
		switch (arg.Type) {
		// デフォルトのSkinパーツがInFocus状態になったとき
		case UIEventType.OnInFocus:
				if ( this.SetNamedFrame("InFocus") ){
					this.State = UIStateType.InFocus;
				}else{
					this.SetNamedFrame("Focus");
					this.State = UIStateType.Focus;
				}
				arg.IsProcessed = true;
			break;

		// デフォルトのSkinパーツがOutFocus状態になったとき
			case UIEventType.OnOutFocus:
				if( this.SetNamedFrame("OutFocus") ){
					this.State = UIStateType.OutFocus;
				}else{
					this.SetNamedFrame("Normal");
					this.State = UIStateType.Normal;
				}
				arg.IsProcessed = true;
			break;
		}
	}
}
}
