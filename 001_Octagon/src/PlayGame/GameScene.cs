/*
 * Runs one play session from start to exit. Initialize builds a private ContentManager, loads the
 * pause menu UI and a black fade texture, and registers a GameTask in a TaskList. Each frame,
 * Update watches pad connections, trial mode, the network session, the Start button and window
 * focus, and pauses or leaves the scene as these require. While paused, the pause menu runs in
 * place of the game; when the game ends, the screen fades to black and a next scene is chosen,
 * sometimes after a deferred score save. Draw layers the tasks, a black overlay whose opacity
 * follows fadeCount, and the UI, and pause changes are sent to remote gamers.
 */
namespace Octagon.PlayGame
{
	#region Using declarations
	using System;

	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.GamerServices;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Net;
	using Microsoft.Xna.Framework.Storage;
	using OctagonLibrary;
	using OctagonLibrary.Graphics;
	using OctagonLibrary.Input;
	using OctagonLibrary.UI;
	#endregion

	public class GameScene : Scene
	{
		#region Property
		/// <summary>
		/// Drives the game task each frame; it is cleared whenever the scene starts exiting, so no
		/// task runs afterwards.
		/// </summary>
		private TaskList tasklist;

		/// <summary>
		/// Its isStart, isEndGame, IsExit and IsSuccess flags steer the pause, fade and next-scene
		/// logic in Update.
		/// </summary>
		private GameTask gametask;
		private PausemenuTask pausemenutask;
		private Texture2D blackMatImage;

		private SpriteBatch spriteBatch;

		/// <summary>
		/// Set at the end of Initialize; until then Update stops right after the UI update.
		/// </summary>
		private bool startcheck;
		private int notSignIn;
		/// <summary>
		/// Trial state seen on the previous frame, used to detect a switch from trial to full mode.
		/// </summary>
		private bool prevtrialMode = false;
        /// <summary>
        /// Set when a full-mode single-player game ends; Update then saves and chooses the next
        /// scene in a later frame, and the exit and focus-loss pause are held back meanwhile.
        /// </summary>
        private bool needsave = false;
       
        private UIData uidata;
        private UIManager uimanager;
        private UISceneAdapter PauseScene;
        private UIButtonNodeAdapter ResumeGame;
        private UIButtonNodeAdapter ExitGame;
        /// <summary>
        /// True when the player quit from the pause menu; this skips the single-player score path
        /// at the end.
        /// </summary>
        private bool PausetoEnd = false;
        /// <summary>
        /// Forces the end-of-game fade path even while the game task has not ended.
        /// </summary>
        private bool GameEnd = false;
        /// <summary>
        /// True while the network error message box is open; Update stops after the UI update until
        /// the callback clears it.
        /// </summary>
        private bool error = false;

        //Contentmanager borrow from gameMain (遊戲被叫回的狀況會導致contentmanager不可用)
        private Microsoft.Xna.Framework.Content.ContentManager content;
        /// <summary>
        /// Gives other code this scene's own content manager, whose assets are unloaded in Destroy.
        /// </summary>
        public Microsoft.Xna.Framework.Content.ContentManager ContentManager { get { return this.content; } }

        /// <summary>
        /// Milliseconds of black, kept between 0 and fadeTime; starting at 1000 makes the first
        /// frame fully black.
        /// </summary>
        private float fadeCount = 1000;
        private float fadeTime = 1000;
        /// <summary>
        /// Read through NextScene once isExiting is set; Title unless a later branch picks another
        /// scene.
        /// </summary>
        private SceneID nextScene = Octagon.SceneID.Title;
        public SceneID NextScene { get { return nextScene; } }

        /// <summary>
        /// The pad indexes are rebound each frame to the controllers assigned to players one and
        /// two.
        /// </summary>
        PadTrigger padtrigger = new PadTrigger(PlayerIndex.One);
        PadTrigger padtrigger2 = new PadTrigger(PlayerIndex.Two);

        /// <summary>
        /// 是否暫停中
        /// </summary>
        private bool isPause = false;
        /// <summary>
        /// The setter changes the flag only; unlike SetPause it neither shows the menu nor informs
        /// remote gamers.
        /// </summary>
        public bool IsPause { get { return isPause; } set { isPause = value; } }
		#endregion

		#region Constructor & Destructor

		#region コンストラクタ
		public GameScene()
		{
			sceneID = (int) Octagon.SceneID.PlayGame; // 呼び出すデフォルトシーンとして使うために値を入れておく
		}
		#endregion

		#region Initialize メソッド 3 段階( Loading & Work & Destroy ) 実行順 1
		/// <summary>
		/// プログラム側で扱う素材、変数等はここで初期化
		/// </summary>
		public override void Initialize()
		{
			// A separate manager over the same services and root, so Unload in Destroy frees only
			// this scene's assets.
			content = new Microsoft.Xna.Framework.Content.ContentManager(GameMain.Instance.Services, GameMain.Instance.Content.RootDirectory);

            uidata = content.Load<UIData>("UI/Titie_Menu");

            // The localized text replaces the loaded text list before the pause scene adapters are
            // built from the data.
            uidata.TextList = GameMain.Instance.LocalizedText;
            uimanager = new UIManager(GameMain.Instance.GraphicsDevice);
           
            PauseScene = new UISceneAdapter(uidata.Scenes["PauseMenu"]);
            ResumeGame = (UIButtonNodeAdapter)PauseScene.Adapters["ResumeGame"];
            ExitGame = (UIButtonNodeAdapter)PauseScene.Adapters["ExitGame"];
          
            tasklist = new TaskList();

			gametask = new GameTask(this);
			pausemenutask = new PausemenuTask(this);

			// Only the game task is registered, so the task list updates and draws just the game.
			tasklist.Register(gametask);

			spriteBatch = new SpriteBatch(GameMain.Instance.GraphicsDevice);
			blackMatImage = content.Load<Texture2D>(@"image/black01");

			base.Initialize(); // 子の Initialize を最後に呼ぶ方式

			startcheck = true;

            notSignIn = 0;

            // Seeded here so the first Update does not see a false trial-mode change.
            prevtrialMode = Guide.IsTrialMode;

            GameMain.Instance.GameOption.viewTipes = false;
		}
		#endregion

		#region Destroy メソッド 3 段階( Loading & Work & Destroy ) 実行順 9
		/// <summary>
		/// シーン終了時の処理等
		/// </summary>
		public override void Destroy()
		{
            // Once content is unloaded and disposed, ContentManager can no longer load; the pad
            // requirement is then reset to two for Multi and one otherwise.
            spriteBatch.Dispose();
			gametask.Dispose();
            content.Unload();
			content.Dispose();
            GameMain.Instance.SetNeedGamePad(GameMain.Instance.GameOption.playMode == GamePlayMode.Multi ? 2 : 1);
			base.Destroy(); // 子の Destroy を最後に呼ぶ方式
		}
		#endregion

		#endregion

		#region Update & Draw
		/// <summary>
		/// Updates the game state
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime)
		{
            // Local multiplayer needs both pads, and losing either one pauses a started game;
            // other modes check only pad 0.
            if (GameMain.Instance.GameOption.playMode == GamePlayMode.Multi)
            {
                GameMain.Instance.SetNeedGamePad(2);
                GameMain.Instance.NeedSigneinCheck = true;
                
                if ((!GameMain.Instance.CheckGamePad(0) || !GameMain.Instance.CheckGamePad(1)) && !isPause && gametask.isStart)
                {
                    // With isPause false this pauses and sends the new state to remote gamers.
                    SetPause(!isPause, (true));
                }
            }
            else if (!GameMain.Instance.CheckGamePadConnect(0) && !isPause && gametask.isStart)
            {
                SetPause(!isPause, (true));
            }

            // Triggers are refreshed before the Start checks below, so IsPress reflects this
            // frame.
            padtrigger.Update();
            padtrigger2.Update();
            

            // A change from trial to full mode leaves at once for Title; clearing the task list
            // stops the game.
            if (prevtrialMode != Guide.IsTrialMode && Guide.IsTrialMode == false)
            {
                nextScene = Octagon.SceneID.Title;
                tasklist.Clear();
                isExiting = true;
            }
            prevtrialMode = Guide.IsTrialMode;

            // The UI is not updated while the Guide overlay is visible.
            if (!Guide.IsVisible)
            {
                uimanager.Update(gameTime);
            }

			if (!startcheck || error)
				return;

            // In a MultiLive game, a missing session or no remote gamers shows one error box; the
            // error flag blocks a repeat, and the callback returns to Title.
            if (!Guide.IsVisible && !gametask.isEndGame && !GameEnd &&
                GameMain.Instance.GameOption.playMode == GamePlayMode.MultiLive)
            {
                if (GameMain.Instance.NetworkManager.NetworkSession == null ||
                    GameMain.Instance.NetworkManager.NetworkSession.RemoteGamers.Count == 0)
                {
                    string error5 = GameMain.Instance.LocalizedText["error5"];
                    string error1 = GameMain.Instance.LocalizedText["error1"];
                    string error2 = GameMain.Instance.LocalizedText["error2"];
                    error = true;
                    String[] buttonText = { error5};
                    Guide.BeginShowMessageBox(GameMain.Instance.GameOption.Player[0].Index, error1, error2, buttonText, 0, MessageBoxIcon.Error, new AsyncCallback(CallbackErrorMessageBox), null);
                }
            }
            // Empty player slots are skipped; a second player also enables the pause menu's second
            // pad index.
            if (GameMain.Instance.GameOption.Player[0] != null)
            {
                uimanager.GamePad1.Index = GameMain.Instance.GameOption.Player[0].Index; 
                padtrigger.Index = GameMain.Instance.GameOption.Player[0].Index;
            }
            if (GameMain.Instance.GameOption.Player[1] != null)
            {
                uimanager.GamePad2.Index = GameMain.Instance.GameOption.Player[1].Index;
                PauseScene.usePadIndex2 = true;
                PauseScene.PadIndex2 = GameMain.Instance.GameOption.Player[1].Index;
                padtrigger2.Index = GameMain.Instance.GameOption.Player[1].Index;
            }
         
            // Deferred save: runs only when the Guide is closed, and when storage exists or saving
            // is off; otherwise it retries on later frames.
            if (!Guide.IsVisible&&needsave)
            {
                StorageDevice storageDevice = GameMain.Instance.StorageDevice;
                if (storageDevice != null|| GameMain.Instance.GameOption.isSave==false)
                {
                    // An index of -1 means no signed-in gamer matches player one's pad, so no
                    // score is saved.
                    int index = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);

                    if (SignedInGamer.SignedInGamers.Count > 0 && index != -1)
                    {
                        ScoreData saveDate = new ScoreData();
                        saveDate.Score = gametask.Player1.Score;
                        saveDate.MaxChain = gametask.TotalMaxChain;
                        saveDate.Stage = gametask.StatgeLv;
                        saveDate.GamerTag = SignedInGamer.SignedInGamers[index].Gamertag;
                        // Save the score
                        if (GameMain.Instance.GameOption.isSave == true && storageDevice != null)
                            GameMain.Instance.SaveScore(saveDate);
                    }
                    // Success goes to Cledit, no signed-in gamer or pad match goes to Title, and
                    // any other case goes to Score with movegametoscore set.
                    if (gametask.IsSuccess)
                    {
                        nextScene = Octagon.SceneID.Cledit;
                    }
                    else if (SignedInGamer.SignedInGamers.Count == 0 || index == -1)
                    {
                        nextScene = Octagon.SceneID.Title;
                    }
                    else
                    {
                        GameMain.Instance.GameOption.movegametoscore = true; 
                        nextScene = Octagon.SceneID.Score;
                    }
                    tasklist.Clear();
                    isExiting = true;
                    SoundManager.AllStop();
                    needsave = false;
                }
            }
            // Losing window focus pauses the game, except while a save is pending.
            if (!GameMain.Instance.IsActive && isPause == false && needsave == false)
            {
                SetPause(!isPause, (true));
            }
            // Start toggles pause only while the game is running; in Multi either pad may press
            // it.
            if (!gametask.isEndGame && GameEnd==false)
            {
                if (GameMain.Instance.GameOption.playMode == GamePlayMode.Multi)
                {
                    if (padtrigger.IsPress(Buttons.Start) || padtrigger2.IsPress(Buttons.Start))
                    {
                        SetPause(!isPause, (true));
                    }
                }
                else if (padtrigger.IsPress(Buttons.Start))
                {
                    SetPause(!isPause, (true));
                }
            }
           
            
            // While paused the task list is not updated, so the game stays frozen.
            if (isPause)
            { UpdatePause(gameTime); return; }
			// End path: fadeCount grows by the elapsed milliseconds and is clamped at fadeTime;
			// from 500 at 16 ms frames, it takes about 32 frames to reach 1000.
			if (gametask.IsExit || GameEnd)
            {
                fadeCount += gameTime.ElapsedGameTime.Milliseconds;
                if (fadeCount > fadeTime)
                { fadeCount = fadeTime;}

                if (GameMain.Instance.CheckGamePad(0))
                {
                    GamePad.SetVibration(GameMain.Instance.GameOption.Player[0].Index, 0,0);
                }
                if (GameMain.Instance.CheckGamePad(1))
                {
                    GamePad.SetVibration(GameMain.Instance.GameOption.Player[1].Index, 0, 0);
                }

                if (fadeCount >= fadeTime)
                {
                    // isExiting guards this, so the next scene is chosen only once.
                    if (!isExiting)
                    {
                        // A single-player game that was not quit from pause goes to GameOver in
                        // trial mode; in full mode it sets needsave and defers the exit.
                        if (!PausetoEnd && GameMain.Instance.GameOption.playMode == GamePlayMode.Single)
                        {
                            int index = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
                            ScoreData saveDate = new ScoreData();
                            saveDate.Score = gametask.Player1.Score;
                            saveDate.MaxChain = gametask.TotalMaxChain;
                            saveDate.Stage = gametask.StatgeLv;
                            if (SignedInGamer.SignedInGamers.Count > 0 && index != -1)
                            {
                                saveDate.GamerTag = SignedInGamer.SignedInGamers[index].Gamertag;
                            }
                            else
                            {
                                saveDate.GamerTag = "---";
                            }

                            if (Guide.IsTrialMode == true)
                            {
                                nextScene = Octagon.SceneID.GameOver;
                            }
                            else
                            {
                                needsave = true;
                            }
                        }
                        else
                            if (gametask.IsSuccess)
                            {
                                nextScene = Octagon.SceneID.Cledit;
                            }
                            else
                            {
                               nextScene = Octagon.SceneID.GameOver;
                            }

						
                    }
                    // The exit waits while a save is pending; the needsave block performs it
                    // later.
                    if (needsave == false)
                    {
                        tasklist.Clear();
                        isExiting = true;
                        SoundManager.AllStop();
                    }

                }
            }
            else
            {
                // Fade-in: once the game starts, the black fades away and is clamped at 0.
                if (fadeCount > 0 && gametask.isStart)
                    fadeCount -= gameTime.ElapsedGameTime.Milliseconds;

                if (fadeCount < 0)
                    { fadeCount = 0; }
            }
         
			// Runs last, after the scene's decisions; after an exit the list is empty and nothing
			// updates.
			tasklist.Update(gameTime);
        }

		/// <summary>
		/// Called when the game should draw itself
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Draw(GameTime gameTime)
		{
			GraphicsDevice d = GameMain.Instance.GraphicsDevice;

            

			// 先に子クラスを実行
            
			tasklist.Draw(gameTime);
			
			// Overlay alpha is 255 * fadeCount / fadeTime: 1000 gives 255 (black), 500 gives 127,
			// and 0 gives 0 (clear).
			int n = (int) (( 255.0f / fadeTime ) * fadeCount );
			
			Color imgcol = new Color( 255, 255, 255, (byte)(255 - n)); // 半透明にしてみたけど半透明からの黒明転ってなんかやだな
			
			// SaveState restores device state after the batch, so the UI drawn next is not
			// affected.
			spriteBatch.Begin(
				SpriteBlendMode.AlphaBlend,
				SpriteSortMode.Texture,
				SaveStateMode.SaveState);
			
			spriteBatch.Draw(
				blackMatImage,
				new Rectangle(0, 0, d.Viewport.Width, d.Viewport.Height ),
				new Color( 255, 255, 255, (byte)n));

			spriteBatch.End();

            // The UI is drawn after the overlay, so the pause menu stays bright above the dimmed
            // game.
            uimanager.Draw(gameTime);
        }
		#endregion

        /// <summary>
        /// Does nothing if the state already matches. Unpausing plays the pause scene's TransTo
        /// transition, and pausing adds the scene to the UI manager; SendRemoto decides whether a
        /// packet is sent.
        /// </summary>
        public void SetPause(bool pause,bool SendRemoto)
        {
            if (pause != isPause)
            {
                if (pause == false)
                {
                    PauseScene.ChangeScene(null, NamedFramePresetType.TransTo);
                }
                else
                {
                    uimanager.AddTask(PauseScene);
                    
                }
                isPause = pause;
                if (SendRemoto)
                {
                    SendPauseState();
                }
            }
        }

        /// <summary>
        /// Stops vibration and holds the fade at half (500 ms), so the paused game appears dimmed.
        /// Pressing ExitGame disconnects and sets the end path for the next frame, and a closed
        /// pause scene ends the pause and informs remote gamers. StageFinder keeps updating while
        /// paused.
        /// </summary>
        private void UpdatePause(GameTime gametime)
        {
            if (GameMain.Instance.CheckGamePadConnect(0))
            {
                GamePad.SetVibration(GameMain.Instance.GameOption.Player[0].Index, 0, 0);
            }
            if (GameMain.Instance.CheckGamePadConnect(1))
            {
                GamePad.SetVibration(GameMain.Instance.GameOption.Player[1].Index,0, 0);
            }

            fadeCount = fadeTime /2;
            if (ExitGame.State == UIStateType.Push)
            {
                PausetoEnd = true;
                GameEnd = true;
                GameMain.Instance.NetworkManager.Disconnect();
            }
            if (PauseScene.IsEnable == false)
            {
                isPause = false;
                SendPauseState();
            }
            
            if (GameTask.Instance.StageFinder != null)
                GameTask.Instance.StageFinder.Update(gametime);
        }


        /// <summary>
        /// Writes a SetPause type byte and the pause flag into the game task's shared writer, then
        /// sends it in order from each local gamer. Without a session nothing is written.
        /// </summary>
        private void SendPauseState()
        {
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;

            PacketWriter packetWriter = GameTask.Instance.PacketWriter;

            if (session != null)
            {
                packetWriter.Write((byte)GamePacketType.SetPause);
                packetWriter.Write(isPause);

                    foreach (LocalNetworkGamer gamer in session.LocalGamers)
                    {
                        if (packetWriter != null)
                        {
                            if (packetWriter.Length > 0)
                            {
                                gamer.SendData(packetWriter, SendDataOptions.InOrder);
                            }
                        }
                    }

                }
        }

        /// <summary>
        /// Runs when the error box is dismissed: it stops vibration, disconnects, exits to Title,
        /// and clears the error flag.
        /// </summary>
        private void CallbackErrorMessageBox(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
            if (GameMain.Instance.CheckGamePad(0))
            {
                GamePad.SetVibration(GameMain.Instance.GameOption.Player[0].Index, 0, 0);
            }
            if (GameMain.Instance.CheckGamePad(1))
            {
                GamePad.SetVibration(GameMain.Instance.GameOption.Player[1].Index, 0, 0);
            }
            GameMain.Instance.NetworkManager.Disconnect();
            //ネットワークゲームのエラーでタイトルに戻る
            nextScene = Octagon.SceneID.Title;
            tasklist.Clear();
            isExiting = true;
            SoundManager.AllStop();
            error = false;
        }
    }
}
