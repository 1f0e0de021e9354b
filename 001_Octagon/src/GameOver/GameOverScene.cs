/*
 * Shows the screen after a game ends, either a purchase menu in trial mode or a continue-or-exit
 * menu otherwise, both taken from one UI data asset. Initialize must run before Update, Draw or
 * Destroy, because it creates the objects they use. Each Update passes the players' pad indices to
 * the UI manager and runs AdUpdate or ContinueUpdate, which set nextScene and isEnd. It then moves
 * fadeCount down toward 0 while the scene is live and up toward fadeTime once isEnd is set. Draw
 * lays a black sprite over the UI with an alpha that follows fadeCount, so the scene fades in from
 * black and fades out before isExiting is raised.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;
using OctagonLibrary.UI;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

namespace Octagon.GameOver {
	public class GameOverScene : Scene {

		private ContentManager content;
		private SpriteBatch spriteBatch;
		private SpriteFont font;

		private float sceneTimer;
		private bool isEnd;
		private float alphaTimer = 255;
		/// <summary>
		/// Milliseconds of darkness, from 0 (clear) to fadeTime (opaque). Starting at fadeTime
		/// makes the scene open fully black and fade in.
		/// </summary>
		private float fadeCount = 1000;
		private float fadeTime = 1000;
		/// <summary>
		/// Trial state seen on the previous live frame, so Update can detect a change of licence
		/// while this screen is open.
		/// </summary>
		private bool prevtrialMode;
		/// <summary>
		/// Set only by the exit button; when the fade-out finishes, Update closes the game instead
		/// of only handing over nextScene.
		/// </summary>
		private bool GameExit;

		private SceneID nextScene = Octagon.SceneID.Title;
		public SceneID NextScene { get { return nextScene; } }

		private Texture2D blackMatImage;

		private UIData uidata;
		private UIManager uimanager;

		private UISceneAdapter ContinueScene;

		private UIButtonNodeAdapter ContinueGame;
		private UIButtonNodeAdapter ExitGame;

		private UISceneAdapter AdScreenScene;

		private UIButtonNodeAdapter Purchase;
		private UIButtonNodeAdapter ReturnToTitle;
		private UIButtonNodeAdapter ExitOctagon;

		/// <summary>
		/// Outgoing packet bytes; ContinueUpdate writes a Continue type byte here and sends it
		/// through each local gamer.
		/// </summary>
		private PacketWriter PWriter = new PacketWriter();
		private PacketReader PReader = new PacketReader();

		public GameOverScene() {
			sceneID = (int)Octagon.SceneID.GameOver;
		}

		public override void Initialize() {
			// Stored before any menu is chosen, so the first Update sees no change of trial state.
			prevtrialMode = Guide.IsTrialMode;
			GameExit = false;
			// A scene-owned content manager, so Destroy can unload this scene's assets without
			// touching the game's shared content.
			content = new ContentManager(GameMain.Instance.Services);
			content.RootDirectory = GameMain.Instance.Content.RootDirectory;
			GraphicsDevice graphicsDevice = GameMain.Instance.GraphicsDevice;
			font = content.Load<SpriteFont>("UIGothic");
			blackMatImage = content.Load<Texture2D>("image/black01");
			spriteBatch = new SpriteBatch(graphicsDevice);

			uidata = content.Load<UIData>("UI/Titie_Menu");
			uidata.TextList = GameMain.Instance.LocalizedText;
			uimanager = new UIManager(GameMain.Instance.GraphicsDevice);
			uidata.Font = font;

			//広告画面情報の初期化
			AdScreenScene = new UISceneAdapter(uidata.Scenes["AdScreen"]);
			Purchase = (UIButtonNodeAdapter)AdScreenScene.Adapters["Purchase"];
			ReturnToTitle = (UIButtonNodeAdapter)AdScreenScene.Adapters["ReturnToTitle"];
			ExitOctagon = (UIButtonNodeAdapter)AdScreenScene.Adapters["ExitGame"];

			//コンティニュー画面情報の初期化
			ContinueScene = new UISceneAdapter(uidata.Scenes["Continue"]);
			ContinueGame = (UIButtonNodeAdapter)ContinueScene.Adapters["ContinueGame"];
			ExitGame = (UIButtonNodeAdapter)ContinueScene.Adapters["ExitGame"];

			// Only one of the two menus becomes a UI task. The buttons of the other menu therefore
			// never report a push.
			if (Guide.IsTrialMode) {
				uimanager.AddTask(AdScreenScene);
			} else {
				uimanager.AddTask(ContinueScene);
			}

			base.Initialize();
		}

		public override void Destroy() {
			if (AdScreenScene!=null) {
				AdScreenScene.Dispose();
			}
			if (ContinueScene != null) {
				ContinueScene.Dispose();
			}
			spriteBatch.Dispose();
			content.Unload();
			content.Dispose();
			base.Destroy();
		}

		public override void Update(GameTime gameTime) {
			if (GameMain.Instance.GameOption.Player[0]!=null) {
				uimanager.GamePad1.Index = GameMain.Instance.GameOption.Player[0].Index;
			}
			if (GameMain.Instance.GameOption.Player[1]!=null) {
				uimanager.GamePad2.Index = GameMain.Instance.GameOption.Player[1].Index;
			}
			uimanager.Update(gameTime);
			// The UI manager is still updated while the Guide overlay is open or the window is
			// inactive, but scene logic and the fade stay frozen.
			if (Guide.IsVisible || !(GameMain.Instance.IsActive)) return;

			//ゲーム起動時や詳細画面表示時にトライアルモードが変わったら
			//即タイトル画面に映るように
			if (prevtrialMode!=Guide.IsTrialMode) {
				if (!Guide.IsTrialMode) {
					nextScene = Octagon.SceneID.Title;
					isEnd = true;
				} 
			}
			prevtrialMode = Guide.IsTrialMode;

			if (Guide.IsTrialMode) {
				AdUpdate(gameTime);
			} else {
				ContinueUpdate(gameTime);
			}

			// Fade-in, for example: with 16 ms frames, fadeCount goes 1000, 984, 968 and reaches 0
			// after about 63 frames.
			if (!isEnd) {
				fadeCount -= gameTime.ElapsedGameTime.Milliseconds;
				if (fadeCount < 0) {
					fadeCount = 0;
				}
				return;
			}
			
			if (isEnd) {
				fadeCount +=gameTime.ElapsedGameTime.Milliseconds;
				if (fadeCount>fadeTime) {
					fadeCount = fadeTime;
				}
				// Once fully dark, isExiting stays set on every later frame. If GameExit is set,
				// the game is also asked to exit.
				if (fadeCount>=fadeTime) {
					isExiting = true;
					if (GameExit) {
						GameMain.Instance.Exit();
					}
				}
			}
		}

		public override void Draw(GameTime gameTime) {
			GraphicsDevice device = GameMain.Instance.GraphicsDevice;

			device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Graphics.Color.Black, 1, 1);

			//UIManagerの描画（UI関連）
			uimanager.Draw(gameTime);

			// Maps fadeCount to alpha: 255/1000*500 gives 127, so half-way through a fade the
			// black sprite is half opaque.
			int abyteColor = (int)(255f / fadeTime * fadeCount);

			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);
			spriteBatch.Draw(blackMatImage,
				new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height),
				new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, (byte)abyteColor));
			spriteBatch.End();
		}

		/// <summary>
		/// Handles the continue menu and the network exchange that keeps both peers in step when
		/// one of them continues.
		/// </summary>
		void ContinueUpdate(GameTime gameTime) {

			NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;

			if (ContinueGame.IsPush) {
				nextScene = Octagon.SceneID.PlayGame;
				isEnd = true;
				PWriter.Write((byte)GamePacketType.Continue);
			} else if (ExitGame.IsPush) {
				GameMain.Instance.NetworkManager.Disconnect();
				GameMain.Instance.GameOption.sessionMode = SessionMode.Unknown;
				nextScene = Octagon.SceneID.Title;
				isEnd = true;
			}

			//通信対戦時に通信が切れたらタイトルに戻る。
			if (GameMain.Instance.GameOption.playMode == GamePlayMode.MultiLive && (session==null || session.RemoteGamers.Count==0)) {
				GameMain.Instance.GameOption.sessionMode = SessionMode.Unknown;
				nextScene = Octagon.SceneID.Title;
				GameMain.Instance.NetworkManager.Disconnect();
				isEnd = true;
			}

			if (session !=null) {
				foreach (LocalNetworkGamer gamer in session.LocalGamers) {
					// The same queued bytes are sent once through each local gamer in the session.
					if (PWriter!=null && PWriter.Length>0) {
						gamer.SendData(PWriter, SendDataOptions.InOrder);
					}
					while (gamer.IsDataAvailable) {
						NetworkGamer sender;
						gamer.ReceiveData(PReader, out sender);
						// Packets sent by a local gamer are skipped, so a player's own Continue is
						// not treated as the opponent's.
						if (sender.IsLocal) continue;


						// Reads type bytes until the packet is used up. The first Continue stops
						// the inner loop, and any other type byte is read and ignored.
						while (PReader.Length > PReader.Position) {


							GamePacketType datatype = (GamePacketType)PReader.ReadByte();

							if (datatype == GamePacketType.Continue) {
								GameMain.Instance.GameOption.viewTipes = true;
								nextScene = Octagon.SceneID.PlayGame;
								isEnd = true;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Trial-mode menu. Purchase needs player one's pad to map to a profile that is signed in
		/// to Live; otherwise it asks the game to run its sign-in check.
		/// </summary>
		void AdUpdate(GameTime gametime) {
			if (Purchase.IsPush) {
				int checkgamepad = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
				if (Gamer.SignedInGamers.Count == 0 || checkgamepad == -1 || !Gamer.SignedInGamers[checkgamepad].IsSignedInToLive) {
					GameMain.Instance.NeedSigneinCheck = true;
				} else {
					try {
						Guide.ShowMarketplace(GameMain.Instance.GameOption.Player[0].Index);
					} catch (GamerPrivilegeException) {
						string Buytext = GameMain.Instance.LocalizedText["error5"];
						string errorTitle = GameMain.Instance.LocalizedText["error1"];
						string errorText = GameMain.Instance.LocalizedText["error13"];
						string[] buttons = { Buytext };


						Guide.BeginShowMessageBox(GameMain.Instance.GameOption.Player[0].Index,
								errorTitle,
								errorText,
								buttons,
								0,
								MessageBoxIcon.Error,
								CallbackErrorMessageBox, null);
					}
				}
			} else if (ReturnToTitle.IsPush) {
				nextScene = Octagon.SceneID.Title;
				isEnd = true;
			} else if (ExitOctagon.IsPush) {
				// Exit leaves nextScene unchanged and relies on GameExit when the fade-out ends.
				GameExit = true;
				isEnd = true;
			}
		}

		/// <summary>
		/// Completes the asynchronous message box; its result is not used.
		/// </summary>
		void CallbackErrorMessageBox(IAsyncResult result) {
			Guide.EndShowMessageBox(result);
		}
	}
}
