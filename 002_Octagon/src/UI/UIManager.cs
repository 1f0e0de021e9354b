/*
 * Hosts up to ten UI scene adapters in fixed slots, feeds them input from two gamepads, updates
 * the active ones and draws the enabled ones in one SpriteBatch pass. AddTask puts an adapter in
 * the first empty or disabled slot and queues it. In the next Update, each queued adapter that is
 * not yet initialized gets both pads' events and an Update call, whether or not the pads changed.
 */
using System;
using System.Runtime;



using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

using	OctagonLibrary.Input;

namespace OctagonLibrary.UI
{
	public	class	UIManager	:	IDisposable
	{

		GraphicsDevice Device;
		SpriteBatch	Sprite;

		/// <summary>
		/// Capacity of Drawlist; when all ten slots hold enabled adapters, AddTask does nothing.
		/// </summary>
		const	int	maxdraw=10;
		UISceneAdapter[]	Drawlist=new UISceneAdapter[maxdraw];
		/// <summary>
		/// One reusable event per pad, passed by ref to adapters; IsProcessed is reset at the start
		/// of every Update.
		/// </summary>
		UIEventArg	inputarg1=new UIEventArg();
		UIEventArg	inputarg2=new UIEventArg();
		Queue<UISceneAdapter>  addUpdate =new Queue<UISceneAdapter>();

		public	PadTrigger	GamePad1
		{
			get
			{
				return	inputarg1.padstate;
			}
		}

		public	PadTrigger	GamePad2
		{
			get
			{
				return	inputarg2.padstate;
			}
		}

		public	UIManager(	GraphicsDevice Device	)
		{
			this.Device=Device;
			this.Sprite=new	SpriteBatch(Device);
			inputarg1.Type	=	UIEventType.OnInput;
			inputarg1.padstate=new PadTrigger	(	PlayerIndex.One	);
			inputarg2.Type	=	UIEventType.OnInput;
			inputarg2.padstate=new PadTrigger	(	PlayerIndex.Two	);
		}

		public	void	Dispose()
		{
			this.Sprite.Dispose();
		}


		public	void	AddTask(	UISceneAdapter	adapter	)
		{
			// An adapter that is already enabled is not added a second time.
			if (adapter.IsEnable)
				return;			
			for (int i=0;i<Drawlist.Length;i++)	{
				if (Drawlist[i]==null || !Drawlist[i].IsEnable){
					// Reset runs before the adapter is marked enabled and given this manager.
					adapter.Reset();
					adapter.IsEnable=true;
					adapter.UIManager	=	this;
					Drawlist[i]=adapter;
					addUpdate.Enqueue (adapter);
					break;
				}}
		}

		public	void	Clear(	)
		{
			for (int i=0;i<Drawlist.Length;i++)	{
				// Disabling the adapter before removing it lets it be added again later through
				// AddTask.
				if (Drawlist[i]!=null && Drawlist[i].IsEnable){
					Drawlist[i].IsEnable=false;
					Drawlist[i]=null;
				}}
		}

		


		public	void	Update(	GameTime	gametime	)
		{
			this.inputarg1.padstate.Update();
			this.inputarg1.IsProcessed=false;
			this.inputarg2.padstate.Update();
			this.inputarg2.IsProcessed=false;
			foreach(UISceneAdapter adapter in Drawlist)
				if (adapter!=null && adapter.IsEnable && adapter.IsActive	)	{
					// Pad 1 takes precedence: an adapter that uses both pads receives only pad 1's
					// event when pad 1 changed this frame.
					if (adapter.usePadIndex1 && this.inputarg1.padstate.IsChange	){
						adapter.SendMessage (this,null,ref this.inputarg1);
					}	else if (adapter.usePadIndex2 && this.inputarg2.padstate.IsChange	){
						adapter.SendMessage (this,null,ref this.inputarg2);
					}
					adapter.Update(gametime);
				}
			if (this.addUpdate.Count > 0	){
				foreach(UISceneAdapter	item in this.addUpdate)	{
					// Adapters that are already initialized are skipped here; they rely on the
					// slot loop above.
					if (!item.IsInit	){
						if (item.usePadIndex1)
							item.SendMessage (this, null, ref this.inputarg1);
						if (item.usePadIndex2)
							item.SendMessage (this, null, ref this.inputarg2);
						item.Update(	gametime	);}}
			}
			// The queue is emptied every frame, so each added adapter goes through this step at
			// most once.
			this.addUpdate.Clear();				 
		}
		
		
		public	void	Draw(	GameTime	gametime	)
		{
			// SaveState restores the graphics device state when End is called.
			this.Sprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront|SpriteSortMode.Texture, SaveStateMode.SaveState);

			
			// Drawing needs only IsEnable, so an adapter that is enabled but not active is drawn
			// without being updated.
			foreach(UISceneAdapter adapter in Drawlist)
				if (adapter!=null && adapter.IsEnable	)
					adapter.Draw(gametime,this.Sprite);
			
			this.Sprite.End();

		}
		
		
		
	}
}
