/*
 * Runs the game: it owns the graphics device, one active Scene, a loading TaskList and shared
 * services (options, collision, localized text, network, storage), all reachable through the
 * static Instance. Each frame, Update either advances the loading screen while a worker thread
 * runs ChangeNextScene, or updates the active scene and starts that thread once the scene reports
 * exit. ChangeNextScene clears nowLoading when it is done, and Update watches for that. Gamepad
 * and storage checks open Guide dialogs whose async callbacks reset the flags that keep a dialog
 * from being reopened. Scores are read from, and merged into, an XML save file in the chosen
 * storage container.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Threading;
using Microsoft.Xna.Framework.Net;
using OctagonLibrary;
using OctagonLibrary.Text;


namespace Octagon
{
	public class GameMain : Microsoft.Xna.Framework.Game
	{
		/// <summary>
		/// When true, scene changes run on a worker thread behind the loading screen; otherwise
		/// ChangeNextScene runs inline inside Update.
		/// </summary>
		static private bool useLoadScreen = true;
		const SceneID startscene = SceneID.Title;
		/// <summary>
		/// True while the storage selector or its follow-up alert is outstanding, so CheckStorage
		/// doesn't reopen the selector; GetStorage clears it on success, and either message box
		/// callback clears it too.
		/// </summary>
		bool storagePendin = false;
		/// <summary>
		/// Set by GetStorage when no connected device was chosen; the next CheckStorage call then
		/// shows the alert box.
		/// </summary>
		bool storagealert = false;
		/// <summary>
		/// Set by an accepted invite so the next ChangeNextScene goes to Title, whatever the
		/// outgoing scene asked for.
		/// </summary>
		bool runinvitestart = false;

		/// <summary>
		/// Assigned in the constructor; read through Instance by code such as GameCamera that has
		/// no reference to the game passed in.
		/// </summary>
		static GameMain singleton = null;
		public static GameMain Instance { get { return singleton; } }

		GameOption gameoption = new GameOption();
		public GameOption GameOption { get { return gameoption; } set { gameoption = value; } }

		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;
		Thread LoadThread = null;

		Scene ActiveScene;
		TaskList tasklist;
		LoadingScreen loading;
		bool nowLoading;

		NetworkManager networkManager;
		public NetworkManager NetworkManager
		{
			get
			{
				return networkManager;
			}
			set
			{
				networkManager = value;
			}
		}


		StorageDevice storage;

		/// <summary>
		/// Each read runs CheckStorage, which may open a Guide dialog and leave storage null, so
		/// callers must check for null.
		/// </summary>
		public StorageDevice StorageDevice
		{
			get
			{
				CheckStorage();
				return storage;
			}
		}

		CollisionManager collisionManager = new CollisionManager();
		public CollisionManager CollisionManager { get { return collisionManager; } }

		LocalizedTextDictionary textlist;
	
		public LocalizedTextDictionary LocalizedText { get { return textlist; } }

		bool needsignein = true;
		/// <summary>
		/// Setting this to true also turns saving back on, so CheckStorage will prompt for a device
		/// again.
		/// </summary>
		public bool NeedSigneinCheck
		{
			get
			{
				return needsignein;
			}
			set
			{
				if(value)
				{
					GameOption.isSave = true;
				}
				needsignein = value;
			}
		}


		/// <summary>
		/// Requests a 1152x640 windowed back buffer with vsync and sets newrecord to -1, meaning no
		/// new record. It also adds GamerServicesComponent, which the Guide and Gamer calls below
		/// depend on.
		/// </summary>
		public GameMain()
		{
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";

			graphics.SynchronizeWithVerticalRetrace = true;
			graphics.PreferredBackBufferWidth = 1152;
			graphics.PreferredBackBufferHeight = 640;
			graphics.IsFullScreen = false;
			GameOption.newrecord = -1;

			gameoption.playMode = GamePlayMode.Unknown;
			gameoption.controlMode = ControlMode.Type_A;
			singleton = this;

			Components.Add(new GamerServicesComponent(this));

		}

		/// <summary>
		/// Builds the first scene synchronously: ActiveScene is still null, so ChangeNextScene
		/// picks Title. This runs before base.Initialize calls LoadContent, so tasklist and loading
		/// don't exist yet, and before networkManager is created.
		/// </summary>
		protected override void Initialize()
		{
			textlist = Content.Load<LocalizedTextDictionary>("Text/Textlist");

			SoundManager.Init();

			ChangeNextScene();

			// Network
			networkManager = new NetworkManager();
			NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);

			base.Initialize();

		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			tasklist = new TaskList();

			loading = new LoadingScreen();
		}

		protected override void UnloadContent()
		{
			loading.Destroy();
		}

		/// <summary>
		/// Runs either inline or on LoadThread. It asks the outgoing scene for its NextScene by
		/// casting to its concrete type, destroys it, collects garbage, then builds and initializes
		/// the new scene. Clearing nowLoading last is the signal Update waits for. An ID with no
		/// case in the second switch leaves ActiveScene null, so Update and Draw then do nothing.
		/// </summary>
		void ChangeNextScene()
		{
			SceneID nextid = SceneID.Title;

			if(ActiveScene != null)
			{
				switch((SceneID)ActiveScene.SceneID)
				{
				case SceneID.RootMenu:
					nextid = SceneID.RootMenu;
					RootMenu rootmenu = (RootMenu)ActiveScene;
					nextid = rootmenu.NextScene;
					break;
				case SceneID.Title:
					nextid = SceneID.PlayGame;
					Title.TitleScene titlescene = (Title.TitleScene)ActiveScene;
					nextid = titlescene.NextScene;
					break;
				case SceneID.Score:
					nextid = SceneID.Title;
					Score.ScoreScene scorescene = (Score.ScoreScene)ActiveScene;
					nextid = scorescene.NextScene;
					break;
				case SceneID.Cledit:
					nextid = SceneID.Title;
					Cledit.CleditScene creditscene = (Cledit.CleditScene)ActiveScene;
					nextid = creditscene.NextScene;
					break;
				case SceneID.PlayGame:
					PlayGame.GameScene gamescene = (PlayGame.GameScene)ActiveScene;
					nextid = gamescene.NextScene;
					break;
				case SceneID.GameOver:
					GameOver.GameOverScene gameoverscene = (GameOver.GameOverScene)ActiveScene;
					nextid = gameoverscene.NextScene;
					break;
				}

				ActiveScene.Destroy();
				ActiveScene = null;
			}

			GC.Collect();

			// An accepted invite overrides the chosen scene, and only for this one change.
			if(runinvitestart)
			{
				nextid = SceneID.Title;
				runinvitestart = false;
			}

			switch(nextid)
			{
			case SceneID.RootMenu:
				ActiveScene = new RootMenu();
				break;
			case SceneID.Title:
				ActiveScene = new Title.TitleScene();
				break;
			case SceneID.Score:
				ActiveScene = new Score.ScoreScene();
				break;
			case SceneID.Cledit:
				ActiveScene = new Cledit.CleditScene();
				break;
			case SceneID.PlayGame:
				ActiveScene = new PlayGame.GameScene();
				break;
			case SceneID.GameOver:
				ActiveScene = new GameOver.GameOverScene();
				break;
			}

			if(ActiveScene != null)
			{
				ActiveScene.Initialize();
			}
			nowLoading = false;
		}

		/// <summary>
		/// Only one of two paths runs per frame. While LoadThread is set, only the loading task
		/// list updates until nowLoading goes false; otherwise the scene updates, and its exit
		/// starts the change.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			CheckGamePadConnect();

			if(LoadThread != null)
			{
				tasklist.Update(gameTime);
				if(!nowLoading)
				{
					// Dropping the thread reference sends Update and Draw back to the scene path
					// from the next frame.
					LoadThread = null;
					tasklist.Delete(loading);
					System.GC.Collect();
				}
			}
			else
			{
				if(ActiveScene != null)
				{
					if(ActiveScene.IsExit)
					{
						if(useLoadScreen)
						{
							loading.Reset();
							tasklist.Register(loading);
							nowLoading = true;
							LoadThread = new System.Threading.Thread(ChangeNextScene);
							LoadThread.Start();
						}
						else
						{
							ChangeNextScene();
						}
					}
					// Skipped on the frame the load thread starts, so the outgoing scene isn't
					// updated while the thread destroys it.
					if(ActiveScene != null && LoadThread == null)
					{
						ActiveScene.Update(gameTime);
					}
				}
			}

			if(networkManager.NetworkSession != null)
			       networkManager.NetworkSession.Update();

			SoundManager.Update();

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			graphics.GraphicsDevice.Clear(Color.Black);

			if(LoadThread != null)
			{
				tasklist.Draw(gameTime);
			}
			else
			{
				if(ActiveScene != null)
				{
					ActiveScene.Draw(gameTime);
				}
			}

			base.Draw(gameTime);
		}


		/// <summary>
		/// Acts only when needGamePad is positive and no Guide UI is open, so each prompt waits for
		/// the previous one to close. With too few signed-in gamers, it shows the sign-in guide
		/// once. On later frames (single player, saving on, not trial mode) it shows an alert
		/// instead, whose callback either turns saving off or re-arms the sign-in prompt.
		/// </summary>
		public void CheckGamePadConnect()
		{
			if(GameOption.needGamePad > 0)
			{
				if(!Guide.IsVisible)
				{
					if(Gamer.SignedInGamers.Count < GameOption.needGamePad)
					{
						if(NeedSigneinCheck)
						{
							// No player with gamepad.
							Guide.ShowSignIn(GameOption.needGamePad, false);
							NeedSigneinCheck = false; // Show the guide only once.
						}
						else if(    GameOption.isSave
							 && (GameOption.needGamePad == 1)
							 && (!Guide.IsTrialMode))
						{
							string option1 = textlist["error5"];
							string option2 = textlist["error6"];

							string message = textlist["error18"];
							string title   = textlist["error3"];
							string[] options = {option1, option2};

							Guide.BeginShowMessageBox(
								title,                              	 // title
								message,                            	 // Text
								options,                              // buttons
								0,                                    // focusButton
								MessageBoxIcon.Alert,               // icon
								new AsyncCallback(CallbackAlertMessageBox2), // callback
								null);                                // AsyncState
						}
					}
					else
					{
						// A slot counts as lost when CheckGamePad finds no signed-in gamer for it
						// while its pad is connected; a slot whose pad is itself disconnected gets
						// no prompt here.
						for(int i=0; i < GameOption.needGamePad; i++)
						{
							int player = CheckGamePad(gameoption.Player[i]);
							if((player == -1) && (gameoption.Player[i] != null))
							{
								if(GamePad.GetState(gameoption.Player[i].Index).IsConnected)
								{
									// Player disconnected.
									if(NeedSigneinCheck)
									{
										Guide.ShowSignIn(GameOption.needGamePad, false);
										NeedSigneinCheck = false; // Show the guide only once.
									}
									else if(	 GameOption.isSave
										 && (GameOption.needGamePad == 1)
										 && (!Guide.IsTrialMode))
									{
										string option1 = textlist["error5"];
										string option2 = textlist["error6"];

										string message = textlist["error18"];
										string title   = textlist["error3"];
										string[] options = {option1, option2};

										Guide.BeginShowMessageBox(
											title,                              	 // title
											message,                            	 // Text
											options,                              // buttons
											0,                                    // focusButton
											MessageBoxIcon.Alert,               // icon
											new AsyncCallback(CallbackAlertMessageBox2), // callback
											null); 
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// True when the slot's gamer is signed in and its pad is connected.
		/// CheckGamePadConnect(int) checks only the pad.
		/// </summary>
		public bool CheckGamePad(int index)
		{
			if(CheckGamePad(gameoption.Player[index]) != -1)
			{
				return true;
			}
			return false;
		}

		public bool CheckGamePadConnect(int index )
		{
			if( gameoption.Player[index] == null )
			{
				return false;
			}
			if( GamePad.GetState(gameoption.Player[index].Index).IsConnected == true )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the position in SignedInGamers of the gamer on info.Index and copies its
		/// gamertag into info. Returns -1 for null info, no matching gamer, a disconnected pad
		/// (after the tag is copied) or needGamePad of zero. Every path returns during the first
		/// outer pass.
		/// </summary>
		public int CheckGamePad(GamerInfo info)
		{
			if(info == null)
			{
				return -1;
			}
			for (int i=0; i < GameOption.needGamePad; ++i)
			{
				SignedInGamer gamer = null;
				for (int j=0; j < Gamer.SignedInGamers.Count; ++j)
				{
					if ((Gamer.SignedInGamers[j] != null)
						&& (Gamer.SignedInGamers[j].PlayerIndex == info.Index))
					{
						// This player index has a gamepad.
						gamer = Gamer.SignedInGamers[j];
						info.TagName = gamer.Gamertag;
						if (!GamePad.GetState(info.Index).IsConnected)
						{
							return -1;
						}
						return j;
					}
				}
				if (gamer == null)
				{
					// The input device asigned to player is not found.
					return -1;
				}
			}
			return -1;
		}


		/// <summary>
		/// Slots from n upward are cleared and slots below n keep their gamers; for example, n=1
		/// with four slots nulls Player[1] to Player[3].
		/// </summary>
		public void SetNeedGamePad(int n)
		{
			GameOption.needGamePad = n;

			for(int i=n; i<GameOption.Player.Length; i++)
				GameOption.Player[i] = null;
		}

		//SignInFlag
		//Error Mesage
		void CallbackAlertMessageBox2(IAsyncResult result)
		{
			// Null means the box closed without a choice, which leaves saving and sign-in
			// unchanged. Button 0 turns saving off. The other button sets NeedSigneinCheck, which
			// turns saving back on and lets the sign-in guide show again. Both storage flags are
			// cleared in every case.
			int? r = Guide.EndShowMessageBox(result);
			if (r != null)
			{
				if (r == 0)
				{
					// Player chose not to use storage.
					GameOption.isSave = false;
				}
				else
				{
					NeedSigneinCheck = true;
				}
			}

			storagePendin = false;
			storagealert = false;
		}

		/// <summary>
		/// Ten placeholder entries with zero score and a "---" tag, used whenever no save data
		/// could be read.
		/// </summary>
		private ScoreData[] InitScoreList()
		{
			ScoreData[] list = new ScoreData[10];
			for(int i=0; i<list.Length; i++)
			{
				list[i] = new ScoreData();
				list[i].Score = 0;
				list[i].MaxChain = 0;
				list[i].Stage = 0;
				list[i].GamerTag = "---";
			}
			return list;
		}

		/// <summary>
		/// Returns the placeholder list when there is no device, no file, data the serializer can't
		/// read, or any exception while reading; Savedata is replaced only after a successful
		/// deserialize.
		/// </summary>
		public ScoreData[] GetScoreList()
		{
			OctagonSaveData Savedata = new OctagonSaveData();
			Savedata.ScoreList = InitScoreList();

			if(StorageDevice != null)
			{
				using(StorageContainer container = StorageDevice.OpenContainer("OctagonSave"))
				{
					string filename = Path.Combine(container.Path, "Octagon.sav");
					if(File.Exists(filename))
					{
						try
						{
							using FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read);

							XmlSerializer ser = new XmlSerializer(typeof(OctagonSaveData));
							using XmlReader reader = XmlReader.Create(stream);
							if(ser.CanDeserialize(reader))
							{
								Savedata = (OctagonSaveData)ser.Deserialize(reader);
							}
							reader.Close();
							stream.Close();
						}
						catch(Exception)
						{
						}
					}
					container.Dispose();
				}
			}

			return Savedata.ScoreList;
		}


		/// <summary>
		/// Reads the current list (placeholders if there is no file), deletes the file, then writes
		/// a new one holding the merged list. If reading fails, the file is deleted before the
		/// exception is thrown. With no storage device nothing is written and newrecord stays -1.
		/// </summary>
		public void SaveScore(ScoreData score)
		{
			GameOption.newrecord = -1;
			OctagonSaveData Savedata = new OctagonSaveData();
			Savedata.ScoreList = InitScoreList();

			if(StorageDevice != null)
			{
				using(StorageContainer container = StorageDevice.OpenContainer("OctagonSave"))
				{
					string filename = Path.Combine(container.Path, "Octagon.sav");
					if(File.Exists(filename))
					{
						try
						{
							XmlSerializer ser = new XmlSerializer(typeof(OctagonSaveData));

							using FileStream stream1 = File.Open(filename, FileMode.Open, FileAccess.Read);
							using XmlReader reader = XmlReader.Create(stream1);
							if(ser.CanDeserialize(reader))
							{
								Savedata = (OctagonSaveData)ser.Deserialize(reader);
							}
							reader.Close();
							stream1.Close();
						}
						catch
						{
							File.Delete(filename);
							throw new InvalidOperationException("データのロードに失敗しました。");
						}
						File.Delete(filename);
					}

					using FileStream stream2 = File.Open(filename, FileMode.Create, FileAccess.Write);

                    XmlSerializer ser2 = new XmlSerializer(typeof(OctagonSaveData));

					MargeScoreList(ref score, ref Savedata);

					ser2.Serialize(stream2, Savedata);

					stream2.Close();

					container.Dispose();
				}
			}


		}

		//スコアがどこにいれられたか
		private void MargeScoreList(ref ScoreData score,ref OctagonSaveData Savedata)
		{
			if((Savedata.ScoreList == null) || (Savedata.ScoreList.Length < 10))
			{
				throw new InvalidOperationException();
			}

			// Inserts score ahead of the first entry with a strictly lower score, shifts the rest
			// down one and drops the tenth; newrecord gets the rank. Example with scores
			// 50,40,30,... and a new 45: slot 0 keeps 50, slot 1 takes 45 (marge becomes -1,
			// newrecord 1), slot 2 reads old[1]=40, and old[9] falls off. A tie goes below the
			// existing score, and a score that beats none leaves the list as it was.
			ScoreData[]  newlist = new ScoreData[10];
			int marge = 0;
			bool margescore = false;

			for(int i=0; i<newlist.Length; i++)
			{
				if(!margescore && (Savedata.ScoreList[i+marge].Score < score.Score))
				{
					newlist[i] = score;
					marge--;
					margescore = true;
					GameOption.newrecord = i;
				}
				else
				{
					newlist[i] = Savedata.ScoreList[i+marge];
				}
			}
			Savedata.ScoreList = newlist;
		}



		/// <summary>
		/// Returns false while it opens a dialog, true otherwise, including when the Guide is
		/// visible, saving is off or a selection is still pending. If GetStorage then sets
		/// storagealert, the next call shows a message box for Player[0], so that slot must be
		/// filled.
		/// </summary>
		bool CheckStorage()
		{
			if(!Guide.IsVisible)
			{
				if(GameOption.isSave)
				{
					if(!storagePendin)
					{
						if((storage == null) || !storage.IsConnected)
						{
							try
							{
								// Set before opening so a call made while the async selector is up
								// doesn't open a second one; the catch resets it if the Guide
								// refuses to open.
								storagePendin = true;
								storage = null;
								Guide.BeginShowStorageDeviceSelector(GetStorage, null);
							}
							catch
							{
								storagePendin = false;
								storage = null;
							}
							return false;
						}
					}
					if(storagealert)
					{
						string option1 = textlist["error5"];
						string option2 = textlist["error6"];

						string message = textlist["error4"];
						string title   = textlist["error3"];
						string[] options = {option1, option2};

						Guide.BeginShowMessageBox(
							GameOption.Player[0].Index,         // playerIndex
							title,                              // title
							message,                            // Text
							options,                            // buttons
							0,                                  // focusButton
							MessageBoxIcon.Alert,               // icon
							new AsyncCallback(CallbackAlertMessageBox),
							null);                              // AsyncState
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Runs when the selector completes. On failure storagePendin stays true, so CheckStorage
		/// skips the selector and shows the alert instead.
		/// </summary>
		void GetStorage(IAsyncResult result)
		{
			StorageDevice store = Guide.EndShowStorageDeviceSelector(result);
			if(store != null)
			{
				if(store.IsConnected)
				{
					storage = store;
					storagePendin = false;
					return;
				}
			}

			//Device is Null or not Conneted.
			storagealert = true;
		}

		/// <summary>
		/// Button 0 turns saving off. Any answer clears both flags, so if saving is still on the
		/// next CheckStorage reopens the selector.
		/// </summary>
		void CallbackAlertMessageBox(IAsyncResult result)
		{
			int? r = Guide.EndShowMessageBox(result);
			if ((r != null) && (r == 0))
			{
				GameOption.isSave = false;
			}
			storagePendin = false;
			storagealert = false;
		}




		/// <summary>
		/// Switches to client multiplayer and forces a trip to Title through runinvitestart,
		/// starting the load thread directly instead of waiting for the scene to exit.
		/// </summary>
		void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
		{
			networkManager.ConnectInvite();
			gameoption.playMode = GamePlayMode.MultiLive;
			gameoption.sessionMode = SessionMode.Client;
			gameoption.isInvite = true;
			runinvitestart = true;


			tasklist.Register(loading);
			nowLoading = true;
			LoadThread = new System.Threading.Thread(ChangeNextScene);
			LoadThread.Start();
		}



	}
}
