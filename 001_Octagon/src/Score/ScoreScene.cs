/*
 * Shows a ten-row high-score table built from a UI asset and the scores returned by the game.
 * Initialize loads content and, when the scene is reached straight from a game, hides the return
 * button. SetScore runs at the start of each Update and keeps retrying until the table is filled
 * once. It waits for the Guide overlay to close, a usable pad and either a storage device or
 * saving being turned off. Update then handles leaving by timer, by the A button or by the return
 * button, and drives the black fade. Destroy clears the game-to-score flag and the new-record
 * index.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.UI;
using OctagonLibrary;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Octagon.Score {
	public class ScoreScene : Scene {

		ContentManager content;
		SpriteFont font;

		/// <summary>
		/// The UI nodes that make up one table row. RankID2 is filled only for the tenth row.
		/// </summary>
		struct RankData {
			public UINodeAdapter RankID;
			public UINodeAdapter RankID2;
			public UINodeAdapter Score;
			public UINodeAdapter MaxChain;
			public UINodeAdapter Stage;
			public UINodeAdapter GamerTag;
		}

		bool isEnd;
		/// <summary>
		/// Display time in milliseconds when arriving from a game: 6000 ms at 16 ms per frame lasts
		/// about 375 frames.
		/// </summary>
		int viewcount = 6000;
		float fadeCount = 1000;
		float fadeTime = 1000;
		float alphaTimer = 0;
		SceneID nextScene = Octagon.SceneID.Title;
		public SceneID NextScene { get { return nextScene; } }

		/// <summary>
		/// One entry per table row; SetScore reads the same ten indices from Scorelist.
		/// </summary>
		RankData[] Ranklist = new RankData[10];

		/// <summary>
		/// True until SetScore has filled the table, so the load is retried every frame until its
		/// conditions are met.
		/// </summary>
		bool needload;
		/// <summary>
		/// Remembers that a sign-in check was already requested. A second failed pad check then
		/// leaves for Title.
		/// </summary>
		bool notsignedin;

		Texture2D blackMatImage;
		SpriteBatch spriteBatch;

		UIData uidata;
		UIManager uimanager;

		UISceneAdapter ScoreSceneAdapter;
		UIButtonNodeAdapter ReturnToMenu;
		UINodeAdapter IconImage;

		ScoreData[] Scorelist;

		public ScoreScene()
		{
			sceneID = (int)Octagon.SceneID.Score;
		}

		public override void Initialize()
		{
			// Blocks the calling thread for two seconds before any content is loaded.
			System.Threading.Thread.Sleep(2000);
			content = new ContentManager(GameMain.Instance.Services);
			content.RootDirectory = GameMain.Instance.Content.RootDirectory;
			font = content.Load<SpriteFont>("Octagonfont");

			spriteBatch = new SpriteBatch(GameMain.Instance.GraphicsDevice);
			blackMatImage = content.Load<Texture2D>("image/black01");

			uidata = content.Load<UIData>("UI/ScoreUI");
			uidata.TextList = GameMain.Instance.LocalizedText;
			uimanager = new UIManager(GameMain.Instance.GraphicsDevice);

			ScoreSceneAdapter = new UISceneAdapter(uidata.Scenes["Score"]);
			uimanager.AddTask(ScoreSceneAdapter);
			ReturnToMenu = (UIButtonNodeAdapter)ScoreSceneAdapter.Adapters["BackString"];
			IconImage = ScoreSceneAdapter.Adapters["Image"];
			uidata.Font = font;

			//キャンペーンから来ていたら戻るボタンを表示しないように
			if (!GameMain.Instance.GameOption.movegametoscore) {
			} else {
				ReturnToMenu.NodeData.Enable = false;
				ReturnToMenu.NodeData.Visible = false;
				IconImage.NodeData.Visible = false;
			}
			needload = true;

			base.Initialize();
		}

		void SetScore() {
			if (!(Guide.IsVisible)) {
				if (needload) {
					if (GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]) == -1) {
						//パッドなしと見なされて
						if (!notsignedin) {
							GameMain.Instance.NeedSigneinCheck = true;
							notsignedin = true;
						} else {
							//シグインしてもダメならスコア画面抜ける
							nextScene = Octagon.SceneID.Title;
							isEnd = true;
						}

						return;
					}

					StorageDevice device = GameMain.Instance.StorageDevice;
					// The scores are loaded when a storage device exists, or when saving is turned
					// off and no device is needed.
					if (device!=null || !GameMain.Instance.GameOption.isSave) {
						//ストレージデバイスが読み込みを許可してなくても
						//セーブデータを読み込まないマシンは素通しに
						Scorelist = GameMain.Instance.GetScoreList();
						for (int i = 0; i < Ranklist.Length; i++) {
							// Rows 1 to 9 use nodes "r1" to "r9". For i = 9 the rank is split over
							// "r10-0" and "r10-1".
							if (i < 9) {
								Ranklist[i].RankID = ScoreSceneAdapter.Adapters["r" + (i + 1).ToString()];
							} else {
								Ranklist[i].RankID = ScoreSceneAdapter.Adapters["r" + (i + 1).ToString() + "-0"];
								Ranklist[i].RankID2 = ScoreSceneAdapter.Adapters["r" + (i + 1).ToString() + "-1"];
							}
							Ranklist[i].Score = ScoreSceneAdapter.Adapters["s" + (i+1).ToString()];
							Ranklist[i].MaxChain = ScoreSceneAdapter.Adapters["c" + (i+1).ToString()];
							Ranklist[i].Stage = ScoreSceneAdapter.Adapters["st" + (i+1).ToString()];
							Ranklist[i].GamerTag = ScoreSceneAdapter.Adapters["tag" + (i+1).ToString()];

							Ranklist[i].Score.Value = Scorelist[i].Score;
							Ranklist[i].MaxChain.Value = Scorelist[i].MaxChain;
							SetStageString(Ranklist[i].Stage, Scorelist[i].Stage);
							Ranklist[i].GamerTag.NodeData.Text = GetGamerTagString(Scorelist[i].GamerTag);
							//--文字色変更
							if (GameMain.Instance.GameOption.newrecord == i) {
								Ranklist[i].RankID.Color = new Microsoft.Xna.Framework.Graphics.Color(90, 236, 104);
								if (Ranklist[i].RankID2 != null) {
									Ranklist[i].RankID2.Color = new Microsoft.Xna.Framework.Graphics.Color(90, 236, 104);
								}
								Ranklist[i].Score.Color = new Microsoft.Xna.Framework.Graphics.Color(90, 236, 104);
								Ranklist[i].MaxChain.Color = new Microsoft.Xna.Framework.Graphics.Color(90, 236, 104);
								Ranklist[i].Stage.Color = new Microsoft.Xna.Framework.Graphics.Color(90, 236, 104);
								Ranklist[i].GamerTag.Color = new Microsoft.Xna.Framework.Graphics.Color(90, 236, 104);
							}
						}
						needload = false;
					}
				}
			}
		}

		public override void Destroy()
		{
			if (spriteBatch!=null) {
				spriteBatch.Dispose();
				spriteBatch = null;
			}
			// Clears the hand-off flags, so a later visit from the menu shows the return button
			// and no highlighted row.
			GameMain.Instance.GameOption.movegametoscore = false;
			GameMain.Instance.GameOption.newrecord = -1; 
			content.Unload();
			content.Dispose();
			base.Destroy();
		}

		public override void Update(GameTime gameTime)
		{
			// Runs even while the Guide overlay is open; SetScore checks the overlay itself.
			SetScore();
			if (!Guide.IsVisible) {
                if (GameMain.Instance.GameOption.Player[0] != null) {
				    uimanager.GamePad1.Index = GameMain.Instance.GameOption.Player[0].Index;
			    }
                if (GameMain.Instance.GameOption.Player[1] != null) {
				    uimanager.GamePad2.Index = GameMain.Instance.GameOption.Player[1].Index;
				}
				uimanager.Update(gameTime);

				// From a game, the scene ends after viewcount runs out or when either player
				// presses A.
				if (GameMain.Instance.GameOption.movegametoscore) {
					viewcount -= gameTime.ElapsedGameTime.Milliseconds;
					if (viewcount <= 0) {
						nextScene = Octagon.SceneID.Title;
						isEnd = true;
					}
					GamePadState gamepad = GamePad.GetState(GameMain.Instance.GameOption.Player[0].Index);
					GamePadButtons buttons = gamepad.Buttons;
					if (buttons.A==ButtonState.Pressed) {
						nextScene = Octagon.SceneID.Title;
						isEnd = true;
					}
					if (GameMain.Instance.GameOption.Player[1]!=null) {
						if (GamePad.GetState(GameMain.Instance.GameOption.Player[1].Index).Buttons.A==ButtonState.Pressed) {
							nextScene = Octagon.SceneID.Title;
							isEnd = true;
						}
					}
				}
				// The return button leaves nextScene at its default, Title.
				if (ReturnToMenu.State == UIStateType.Push) {
					//選択された
					if (!isEnd) {
						//シーン遷移の準備
						isEnd=true;
					}
				}
			}

			// The same fade as on entry, reversed: fadeCount climbs to fadeTime, then isExiting is
			// set.
			if (isEnd) {
				fadeCount +=gameTime.ElapsedGameTime.Milliseconds;
				if (fadeCount>fadeTime) {
					fadeCount = fadeTime;
				}
				if (fadeCount>=fadeTime) {
					isExiting = true;
					return;
				}
			} else {
				if (fadeCount > 0) {
					fadeCount -= gameTime.ElapsedGameTime.Milliseconds;
					if (fadeCount < 0) {
						fadeCount = 0;
					}
				}

			}
		}

		public override void Draw(GameTime gameTime)
		{
			GraphicsDevice device = GameMain.Instance.GraphicsDevice;

			//SpriteBatchの描画处理
			uimanager.Draw(gameTime);
			
			//ここからフェードアウト
			int abyteColor = (int)(255f / fadeTime * fadeCount);
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);
			spriteBatch.Draw(blackMatImage,
				new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height),
				new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, (byte)abyteColor));
			spriteBatch.End();

		}

		/// <summary>
		/// A stage value of 0 is shown as "--" instead of a number.
		/// </summary>
		void SetStageString(UINodeAdapter node, int stage) {
			string work;
			if (stage == 0) {
				work = "--";
			} else {
				work = stage.ToString();
			}
			node.NodeData.Text = work;
		}

		/// <summary>
		/// Cuts tags to ten characters: "ABCDEFGHIJKL" becomes "ABCDEFGHIJ", while shorter tags
		/// pass unchanged.
		/// </summary>
		string GetGamerTagString(string tagname) {
			if (tagname.Length < 10) {
				return tagname;
			} else {
				return tagname.Substring(0, 10);
			}
		}
	}
}
