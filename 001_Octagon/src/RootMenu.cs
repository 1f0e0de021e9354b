/*
 * Menu scene that wraps one RootMenuTask in its own TaskList. Once the task exits, it maps the
 * selected entry to the SceneID that GameMain reads through NextScene. The two-player and network
 * entries map to PlayGame, the same as single play.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OctagonLibrary;

namespace Octagon
{
	public class RootMenu : Scene
	{
		TaskList tasklist;
		RootMenuTask menutask;

		SceneID nextScene;

		public SceneID NextScene{get{return nextScene;}}

		public RootMenu()
		{
			sceneID = (int)Octagon.SceneID.RootMenu;
			tasklist = new TaskList();
			menutask = new RootMenuTask("RootMenu");
			tasklist.Register(menutask);
		}


		public override void Initialize()
		{
		}

		public override void Destroy()
		{
		}

		/// <summary>
		/// The entry is read only after the task reports exit; the list is then cleared, isExiting
		/// is set and the task isn't updated that frame. An entry with no case leaves nextScene
		/// unchanged.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if(menutask.IsExit)
			{
				switch(menutask.SelectEntry)
				{
				case RootMenuEntry.Title:
					nextScene = Octagon.SceneID.Title;
					break;
				case RootMenuEntry.PlayGame:
					nextScene = Octagon.SceneID.PlayGame;
					break;
				case RootMenuEntry.GameOver:
					nextScene = Octagon.SceneID.GameOver;
					break;
				case RootMenuEntry.PlayGame2p:
					nextScene = Octagon.SceneID.PlayGame;
					break;
				case RootMenuEntry.Network:
					nextScene = Octagon.SceneID.PlayGame;
					break;
				case RootMenuEntry.Cledit:
					nextScene = Octagon.SceneID.Cledit;
					break;
				}
				tasklist.Clear();
				isExiting = true;
				return;
			}
			menutask.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			menutask.Draw(gameTime);
		}


	}
}
