/*
 * Drives one game session. The constructor loads UI scenes and the stage, effect and character
 * systems on two worker threads and spins until both finish; after that, Update and Draw run once
 * per frame. Update advances stage logic and characters, decides when play starts and ends, counts
 * the bonus into the score, and moves the camera, shield gauge and field-break fall. Every sixth
 * frame it flushes the shared PacketWriter to the network. Other code reaches this object through
 * the static Instance and calls SetUIEffect, SetShield, SetShieldMax, SyncShield and the score
 * setters, several of which append packets to that writer between flushes. Stage progress comes
 * from a StageManager on a host or local game and from a StageFinder on a networked client.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using OctagonLibrary;
using OctagonLibrary.Character;
using OctagonLibrary.Graphics;
using OctagonLibrary.Stage;
using OctagonLibrary.UI;
using OctagonLibrary.SpriteAnimation;
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace Octagon.PlayGame
{
    /// <summary>
    /// Holds all per-session play state. The constructor overwrites the static singleton and
    /// Dispose clears it, so Instance refers to the most recently built task.
    /// </summary>
    public class GameTask:Task, IDisposable
    {
        #region フィールド

        /// <summary>
        /// Passed to the CharacterManager constructor as its list size.
        /// </summary>
        private const int CharaListSize = 100;	//キャラクターリストのサイズ
        /// <summary>
        /// Y coordinate that active players are lifted to when a field break starts; PlayerFall
        /// then lowers them from here until they reach 10.
        /// </summary>
        private const int FieldBreakHeight = 1010;	//プレイヤーが落ちる処理のための高さ
        /// <summary>
        /// Value endcount is set to when play ends, so the clear or game-over effect runs this many
        /// milliseconds before isExiting is set.
        /// </summary>
        private const int StageEndEffectTime = 500;	//ステージが終了したらどのぐらい待つか(ms)
        /// <summary>
        /// Passed whole to the shader as its Time parameter in Draw. Only element 0 is advanced
        /// here, in seconds since construction. Update also uses it to skip the partner-death rule
        /// during the first five seconds.
        /// </summary>
        private float[] effectTimer = new float[3];

        // ゲーム全体で一つのインスタンスを共有
        private static GameTask singleton = null;	//ゲームタスクのインスタンス

        private GameScene parentScene;	//親のゲームシーン

        /// <summary>
        /// Displayed level. It starts at 1, goes up by one each time a level-up animation finishes,
        /// and AddLevel stops it at 50.
        /// </summary>
        private int stagelevel = 1;

        MainEffect mainEffect;
        WaveEffect waveEffect;
        MGF mgf;

        /// <summary>
        /// Null before any GameTask is constructed and after Dispose.
        /// </summary>
        public static GameTask Instance
        {
            get { return singleton; }
        }

        public GameScene GameScene
        {
            get { return parentScene; }
        }

        public GameCamera Camera
        {
            get { return mainCamera; }
        }
        /// <summary>
        /// LoadStage builds a StageManager only outside client mode, so a client takes its field
        /// from the StageFinder instead. Both are null until LoadStage has run.
        /// </summary>
        public Field Field
        {
            get
            {
                if (sessionmode == SessionMode.Client)
                    return stageFinder.Field;
                return stagemanager.Field;
            }
        }

        //マルチの場合は[0]をプレイヤー1、[1]をプレイヤー2とする
        public PlayerInfo Player1
        {
            get { return Player1Info; }
        }
        public PlayerInfo Player2
        {
            get { return Player2Info; }
        }

        public StageManager StageManager
        {
            get { return stagemanager; }
        }
        public StageFinder StageFinder
        {
            get { return stageFinder; }
        }

        GameCamera mainCamera;	//カメラ

        private StageManager stagemanager;	//ステージマネージャ
        private StageFinder stageFinder;     //ステージマネージャ

        private PacketWriter pwriter;
        public PacketWriter PacketWriter
        {
            get { return pwriter; }
        }

        /// <summary>
        /// Update flushes the packet writer on every sixth call rather than every frame.
        /// </summary>
        int framesBetweenPackets = 6; // パケットを送る頻度を調整

        /// <summary>
        /// Counts Update calls since the last flush; reset to 0 once it reaches
        /// framesBetweenPackets.
        /// </summary>
        int framesSinceLastSend;

        /// <summary>
        /// Set on clear or game over. After that, Update only counts endcount down toward exit and
        /// stops updating the shield gauge and boss timer.
        /// </summary>
        bool isend; //ステージ終了時処理

        /// <summary>
        /// True from AddLevel until the level-up scene reports itself disabled; that is the moment
        /// stagelevel is incremented.
        /// </summary>
        bool isLevelAddEffect;  //エフェクトをかけているかどうか

        private PlayerInfo Player1Info = new PlayerInfo(PlayerIndex.One);
        private PlayerInfo Player2Info = new PlayerInfo(PlayerIndex.Two);

        CharacterManager charaManager;
        public CharacterManager CharaManager
        {
            get { return charaManager; }
        }

        /// <summary>
        /// Frames left before shield regeneration resumes. SetShield and SyncShield set it, and
        /// UpdateShieldGauge lowers it by one per frame, stopping at 0.
        /// </summary>
        int shieldRecovery;
        /// <summary>
        /// Displayed cap. It slides down one unit per frame toward shieldmax, so a cut to the cap
        /// is animated rather than instant.
        /// </summary>
        float shieldmaxdraw = 100;
        /// <summary>
        /// Current cap on the shield. SetShieldMax keeps it between 10 and 100, and
        /// UpdateShieldGauge resets it to 100 while players are down.
        /// </summary>
        float shieldmax = 100;
        float shield = 100;     //シールド値
        float shieldDraw = 100; //描画用値
        public float Shield
        {
            get { return shield; }
        }

        ShieldGauge shieldgauge = new ShieldGauge();

        /// <summary>
        /// True while the bonus result screen is shown. It suspends the normal stage-end check and
        /// enables the bonus count-up in Update.
        /// </summary>
        bool isViewResult;

        int startcount;
        /// <summary>
        /// Millisecond countdown with two uses: the delay after play ends before exit, and, while
        /// play continues, the hold after the result screen closes before stage end is checked
        /// again.
        /// </summary>
        int endcount;

        public ResultScreen ResultScreen
        {
            get { return resultscreen; }
        }

        ResultScreen resultscreen = new ResultScreen();

        public BossTimer BossTimer
        {
            get { return bosstimer; }
        }

        BossTimer bosstimer = new BossTimer();

        //Load処理をスレッドに移したので、default値をfalseに
        volatile bool isLoadUIThreaEnd;
        /// <summary>
        /// Each loader sets its flag as its last statement. Both flags are volatile so the
        /// constructor's spin loops see writes made on the other threads.
        /// </summary>
        volatile bool isLoadStageThreadEnd;

        /// <summary>
        /// Kept as fields because each loader calls SetProcessorAffinity on its own Thread object,
        /// which therefore must be assigned before Start.
        /// </summary>
        Thread LoadUIThread;
        Thread LoadStageThread;

        #endregion

        #region Property

        GpuParticle particle;
        public GpuParticle Particle
        {
            get { return particle; }
        }

        SpriteEffectRender effectRender;
        public SpriteEffectRender EffectRender
        {
            get { return effectRender; }
        }

        Sequence seqFieldBreak;          //フィールド(足場)割れる表現
        SpriteEffect FieldBreakEffect;	//実際に使うエフェクト

        /// <summary>
        /// Copied from the stage logic when play ends; false on game over.
        /// </summary>
        bool isSuccess;
        public bool IsSuccess
        {
            get
            {
                return isSuccess;
            }
        }

        Sequence seqP1Circle1;         //P1が起点
        SpriteEffect P1Circle1Effect;

        Sequence seqP2Circle1;         //P2が起点
        SpriteEffect P2Circle1Effect;

        /// <summary>
        /// Set from outside through IsFieldBreak. UpdateFieldBreak consumes it on the next frame
        /// and clears it, so each set triggers exactly one break.
        /// </summary>
        private bool isfieldbreak;
        public bool IsFieldBreak
        {
            get
            {
                return isfieldbreak;
            }
            set
            {
                isfieldbreak = value;
            }
        }

        UIData uidata;
        UIManager uimanager;

        UISceneAdapter MainUI;

        UISceneAdapter LevelUI;

        UINodeAdapter LevelCounter;

        UISceneAdapter UIEStart;
        UISceneAdapter UIENextStage;
        UISceneAdapter UIEWarning;
        UISceneAdapter UIEBoss;
        UISceneAdapter UIEClear;
        UISceneAdapter UIEGameOver;
        UISceneAdapter UIECongratulations;
        UISceneAdapter UIELevel;
        UINodeAdapter LevelCounterB;
        UISceneAdapter LevelFinal;

        UISceneAdapter LevelFinalB;

        /// <summary>
        /// Named frames of the main console scene; ChangeFrameState selects among them.
        /// </summary>
        NamedFrameData NFFrameNormal;
        NamedFrameData NFFrameZero;
        NamedFrameData NFFrameWarning;
        NamedFrameData NFFrameBreakStart;
        NamedFrameData NFFrameBreakEnd;
        NamedFrameData NFFrameDamage;
        /// <summary>
        /// Normal, Zero and Damage are recorded as the current state. Warning, BreakStart and
        /// BreakEnd are played once, and ChangeFrameState records Normal after them.
        /// </summary>
        enum FrameState
        {
            Normal,             //通常
            Zero,               //ゼロ
            Warning,            //警告
            BreakStart,         //フィールドブレイク開始
            BreakEnd,           //フィールドブレイク終了
            Damage,             //ダメージ
        }
        FrameState framestate = FrameState.Normal;

        /// <summary>
        /// Per-stage tallies. SetResultScore reads them for the bonus screen and then resets them
        /// to 0.
        /// </summary>
        int bossdestroy = 0;
        public int BossDestroy
        {
            get
            {
                return bossdestroy;
            }
            set
            {
                bossdestroy = value;
            }
        }

        int bossscore = 0;
        public int BossScore
        {
            get
            {
                return bossscore;
            }
            set
            {
                bossscore = value;
            }
        }

        int timebonus = 0;
        public int TimeBonus
        {
            get
            {
                return timebonus;
            }
            set
            {
                timebonus = value;
            }
        }

        int maxchain = 0;
        public int MaxChain
        {
            get
            {
                return maxchain;
            }
            set
            {
                // Only raises the value; assigning a smaller or equal chain is ignored.
                if (maxchain < value)
                {
                    maxchain = value;
                    // Also offers the value to the session-wide record, whose setter likewise only
                    // raises.
                    TotalMaxChain = value;
                    NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
                    if (session != null)
                    {
                        // Appended to the shared writer and sent with the next periodic flush in
                        // Update. The byte cast keeps only the low eight bits, so a chain of 300
                        // is sent as 44.
                        PacketWriter.Write((Byte)GamePacketType.MaxChain);
                        PacketWriter.Write((Byte)maxchain);
                    }	
                }
            }
        }

        /// <summary>
        /// Highest chain over the whole session. Unlike maxchain, SetResultScore does not reset it.
        /// </summary>
        int totalmaxchain = 0;
        public int TotalMaxChain
        {
            get
            {
                return totalmaxchain;
            }
            set
            {
                if (totalmaxchain < value)
                {
                    totalmaxchain = value;
                }
            }
        }

        public bool isEndGame
        {
            get
            {
                return isend;
            }
        }

        /// <summary>
        /// Fade state for DrawFade: fadelevel is the current overlay alpha, fadecount the step
        /// added per draw, and fadeend the target. fadetime and fadeendtime hold the duration given
        /// to SetFade.
        /// </summary>
        bool isfade;
        int fadecount;
        int fadelevel = 0;
        float fadetime = 0.0f;
        float fadeendtime = 0.0f;
        int fadeend = 0;

        public bool isStart
        {
            get
            {
                return isstart;
            }
        }

        public int StatgeLv
        {
            get
            {
                return stagelevel;
            }
        }

        /// <summary>
        /// Becomes true once every required player is active. The end-of-game checks in Update run
        /// only after that.
        /// </summary>
        bool isstart = false;
        SpriteBatch fadesprite;
        Texture2D blackMatImage;
        /// <summary>
        /// Captured in the constructor before the loader threads start, because LoadStage reads it
        /// to decide whether to build a StageManager.
        /// </summary>
        SessionMode sessionmode;
        #endregion
        // ==============================================================

        public GameTask(GameScene parentScene)
        {
            this.parentScene = parentScene;

            sessionmode = GameMain.Instance.GameOption.sessionMode;

            // Published before loading starts, so Instance already returns this object while the
            // loader threads run.
            singleton=this;

            mainEffect = new MainEffect(GameScene.ContentManager);
            waveEffect = new WaveEffect(GameScene.ContentManager);
            mgf = new MGF(GameMain.Instance);
            //ネットワーク用関連
            pwriter = new PacketWriter();

            fadesprite = new SpriteBatch(GameMain.Instance.GraphicsDevice);
            // Black texture that DrawFade stretches over the whole viewport with varying alpha.
            blackMatImage = parentScene.ContentManager.Load<Texture2D>("image/black01");

            // UI and stage loading run in parallel on separate threads and assign separate fields.
            // Both read parentScene, which is set above, and LoadStage also reads sessionmode.
            LoadUIThread = new Thread(LoadUI);
            LoadUIThread.Start();

            LoadStageThread = new Thread(LoadStage);
            LoadStageThread.Start();

            mainCamera = new GameCamera();

            //スレッド終了確認処理
            while (!isLoadUIThreaEnd) ;
            while (!isLoadStageThreadEnd) ;

            // The constructor waits in two busy loops until both loaders have set their flags.
            // Only then do Field and CharaManager exist, which these assignments need.
            mainEffect.Camera = Camera;
            mainEffect.Field = this.Field;
            mainEffect.CharacterManager = CharaManager;
            
            waveEffect.Camera = Camera;
            waveEffect.Field = this.Field;
            waveEffect.CharacterManager = CharaManager;
            
        }

        private void LoadUI()
        {
            //CPUコア指定(バランス良く負荷かけるように(パーティクルと競合しないように))
            int[] thread_affinity = { 4 };
            // Pins this loader to the hardware thread listed, separate from the one LoadStage
            // uses; SetProcessorAffinity exists on the Xbox 360 build of XNA.
            LoadUIThread.SetProcessorAffinity(thread_affinity);

            uidata = parentScene.ContentManager.Load<UIData>("UI/GameUI");
            uidata.TextList = GameMain.Instance.LocalizedText;
            uimanager = new UIManager(GameMain.Instance.GraphicsDevice);

            MainUI = new UISceneAdapter(uidata.Scenes["Mainconsole"]);
            uimanager.AddTask(MainUI);

            // Each name must match a named frame in the Mainconsole scene of the loaded UI data.
            NFFrameNormal = MainUI.GetNamedFrame("NormalStart");
            NFFrameZero = MainUI.GetNamedFrame("ZEROStart");
            NFFrameWarning = MainUI.GetNamedFrame("WarningStart");
            NFFrameBreakStart = MainUI.GetNamedFrame("BreakStart");
            NFFrameBreakEnd = MainUI.GetNamedFrame("BreakRestart");
            NFFrameDamage = MainUI.GetNamedFrame("DamageStart");

            // Both players build their UI from the same data and manager.
            Player1Info.CreateUI(uidata, uimanager);
            Player2Info.CreateUI(uidata, uimanager);

            // UpdateShieldGauge drives the Value, Value2, Value3, BG and BG2 adapters each frame.
            // Ranble is the frame shown when the cap drops.
            shieldgauge.ShieldUI = new UISceneAdapter(uidata.Scenes["ShieldGauge"]);
            shieldgauge.Value = shieldgauge.ShieldUI.Adapters["Value"];
            shieldgauge.DrawValue = shieldgauge.ShieldUI.Adapters["Value2"];
            shieldgauge.RemitValue = shieldgauge.ShieldUI.Adapters["Value3"];
            shieldgauge.BG = shieldgauge.ShieldUI.Adapters["BG"];
            shieldgauge.BG2 = shieldgauge.ShieldUI.Adapters["BG2"];
            shieldgauge.RanbleFrame = shieldgauge.ShieldUI.GetNamedFrame("Ranble");
            shieldgauge.NoramlFrame = shieldgauge.ShieldUI.GetNamedFrame("Noraml");
            uimanager.AddTask(shieldgauge.ShieldUI);
            //ノーマル状態で表示
            shieldgauge.ShieldUI.SetNamedFrame(shieldgauge.NoramlFrame);

            // Only the manager and adapters are handed over here; this method does not add the
            // timer scene to the manager.
            bosstimer.manager = uimanager;
            bosstimer.UITimer = new UISceneAdapter(uidata.Scenes["Timer"]);
            bosstimer.Minutes = bosstimer.UITimer.Adapters["Minutes"];
            bosstimer.Seconds = bosstimer.UITimer.Adapters["Seconds"];
            bosstimer.Milliseconds = bosstimer.UITimer.Adapters["Milliseconds"];
            bosstimer.Normal = bosstimer.UITimer.GetNamedFrame("Noraml");
            bosstimer.Danger = bosstimer.UITimer.GetNamedFrame("Danger");
            bosstimer.Danger2 = bosstimer.UITimer.GetNamedFrame("Danger2");
            bosstimer.FadeR = bosstimer.UITimer.GetNamedFrame("FadeR");
            bosstimer.FadeW = bosstimer.UITimer.GetNamedFrame("FadeW");

            // The result scene is added to the manager only when SetUIEffect(7) opens it.
            resultscreen.ResultUI = new UISceneAdapter(uidata.Scenes["Result"]);
            resultscreen.StageBossCountValue = resultscreen.ResultUI.Adapters["XCount1"];
            resultscreen.StageBossScoreValue = resultscreen.ResultUI.Adapters["CountBoss"];
            resultscreen.MaxChainCountValue = resultscreen.ResultUI.Adapters["XCount2"];
            resultscreen.MaxChainScoreValue = resultscreen.ResultUI.Adapters["CountChain"];
            resultscreen.TimeCountValue = resultscreen.ResultUI.Adapters["XCount3"];
            resultscreen.TimeScoreValue = resultscreen.ResultUI.Adapters["CountTime"];
            resultscreen.TotalBonusValue = resultscreen.ResultUI.Adapters["CountBonus"];
            resultscreen.OpenFrame = resultscreen.ResultUI.GetNamedFrame("Open");
            resultscreen.CloseFrame = resultscreen.ResultUI.GetNamedFrame("Close");

            LevelUI = new UISceneAdapter(uidata.Scenes["LevelView"]);
            LevelCounter = LevelUI.Adapters["Counter"];
            // Starts at 1 to match the initial stagelevel.
            LevelCounter.Value = 1.0f;
            uimanager.AddTask(LevelUI);

            // These effect scenes are created but not started. SetUIEffect, AddLevel and Update
            // add them to the manager when needed.
            UIEStart = new UISceneAdapter(uidata.Scenes["PlayerStart"]);
            UIENextStage = new UISceneAdapter(uidata.Scenes["NextStage"]);
            UIEWarning = new UISceneAdapter(uidata.Scenes["Warning"]);
            UIEBoss = new UISceneAdapter(uidata.Scenes["BossStart"]);
            UIEClear = new UISceneAdapter(uidata.Scenes["BossClear"]);
            UIEGameOver = new UISceneAdapter(uidata.Scenes["GameOver"]);
            UIECongratulations = new UISceneAdapter(uidata.Scenes["CONGRATULATIONS"]);
            UIELevel = new UISceneAdapter(uidata.Scenes["LevelAddView"]);

            LevelCounterB = UIELevel.Adapters["Counter"];

            LevelFinal = new UISceneAdapter(uidata.Scenes["Final"]);

            LevelFinalB = new UISceneAdapter(uidata.Scenes["LevelFinal"]);
            
            // Must stay last so the constructor cannot continue before every field above is
            // assigned.
            isLoadUIThreaEnd = true;
        }
        /// <summary>
        /// ロードをスレッド化するためまとめる
        /// </summary>
        private void LoadStage()
        {
            //CPUコア指定(バランス良く負荷かけるように(UIと競合しないように))
            int[] thread_affinity = { 5 };
            LoadStageThread.SetProcessorAffinity(thread_affinity);

            // Any mode other than single play gets a 1024-entry particle pool; single play gets
            // 2048.
            if (GameMain.Instance.GameOption.playMode != GamePlayMode.Single)
                particle = new GpuParticle(GameMain.Instance, 1024);
            else
                particle = new GpuParticle(GameMain.Instance, 2048);

            SpriteAnimationData animData = parentScene.ContentManager.Load<SpriteAnimationData>("effect/Animation");
            effectRender = new SpriteEffectRender(animData,particle,128);

            seqFieldBreak = EffectRender.Animation.Sequence["fieldBreak"];
            FieldBreakEffect = new SpriteEffect();

            // Each player has its own circle effect with its own sequence. Update repositions each
            // one in front of its player every frame.
            seqP1Circle1 = EffectRender.Animation.Sequence["PlayerCircle1"];
            P1Circle1Effect = new SpriteEffect();
            P1Circle1Effect.Sequence = seqP1Circle1;

            seqP2Circle1 = EffectRender.Animation.Sequence["PlayerCircle2"];
            P2Circle1Effect = new SpriteEffect();
            P2Circle1Effect.Sequence = seqP2Circle1;

            // Only player 1's circle is registered here. Update adds both circles again each frame
            // while their players are alive.
            EffectRender.Add(P1Circle1Effect);
            //キャラクターマネージャ
            charaManager=new CharacterManager(this,CharaListSize);

            // Clients load no stage list; they follow the host through the StageFinder.
            if (sessionmode != SessionMode.Client)
            {
                var slist = parentScene.ContentManager.Load<StageList>("Stage/StageList");
                stagemanager = new StageManager(slist);
            }

            // Any network session gets a StageFinder, so a networked host has both objects and
            // Update ticks each one that exists.
            if (GameMain.Instance.NetworkManager.NetworkSession != null)
                stageFinder = new StageFinder();

            isLoadStageThreadEnd = true;
        }

        public void Dispose()
        {
            
            // Only clears the static reference; the finalizer below releases the graphics objects.
            singleton = null;
        }

        ~GameTask()
        {
            // Releases the black texture, the fade sprite batch, both effects, the particle system
            // and the render helper held by this task. particle and mgf are null-checked first.
            blackMatImage.Dispose();
            fadesprite.Dispose();


            mainEffect.Dispose();
            waveEffect.Dispose();

            mainEffect = null;
            waveEffect = null;

            if (particle != null)
            {
                particle.Dispose();
                particle = null;
            }

            if (mgf != null)
            {
                mgf.Dispose();
                mgf = null;
            }
        }


        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Adds the frame's millisecond component as seconds; a 16 ms frame adds 0.016.
            effectTimer[0] += gameTime.ElapsedGameTime.Milliseconds / 1000f;

            //ステージマネージャー更新
            if (stageFinder != null)
            {
                // Stage logic is ticked before the characters. On a networked host both stage
                // objects are ticked.
                stageFinder.Update(gameTime);
            }
            if (stagemanager != null)
            {
                stagemanager.Update(gameTime);
            }
           
            charaManager.Update(gameTime);

            //ここでスタートの条件
            if (isstart == false)
            {
                // Play starts when player 1 is active in single mode, or when both players are
                // active otherwise. Until then none of the end checks below run.
                if (GameMain.Instance.GameOption.playMode == GamePlayMode.Single)
                {
                    if (Player1Info.IsActive == true)
                    {
                        isstart = true;
                    }
                }
                else
                {
                    if (Player1Info.IsActive == true && Player2Info.IsActive == true)
                    {
                        isstart = true;
                    }
                }
            }
            else
            {
                //ゲーム終了条件(プレイヤー生存を調べて、プレイヤーが生存しているかどうか)
                if (isend == true)
                {
                    // Counts down from StageEndEffectTime; at zero or below the task asks to exit.
                    endcount -= gameTime.ElapsedGameTime.Milliseconds;
                    if (endcount <= 0)
                    {
                        isExiting = true;
                    }
                    else if (GameMain.Instance.GameOption.playMode == GamePlayMode.Single && endcount < (-StageEndEffectTime))
                    {
                        //一コが押されたら抜ける
                        if (GameMain.Instance.CheckGamePad(0) == true)
                        {
                            if (GamePad.GetState(GameMain.Instance.GameOption.Player[0].Index).IsButtonDown(Buttons.Start) == true ||
                                GamePad.GetState(GameMain.Instance.GameOption.Player[0].Index).IsButtonDown(Buttons.A) == true)
                            {
                                isExiting = true;
                            }
                        }
                        if(GameMain.Instance.CheckGamePad(1)==true)
                        {
                            if (GamePad.GetState(GameMain.Instance.GameOption.Player[1].Index).IsButtonDown(Buttons.Start) == true ||
                                GamePad.GetState(GameMain.Instance.GameOption.Player[1].Index).IsButtonDown(Buttons.A) == true)
                            {
                                isExiting = true;
                            }
                        }
                    }
                }
                else
                {
                    // Skipped in single mode and during the first five seconds of effectTimer.
                    if (effectTimer[0] > 5 && GameMain.Instance.GameOption.playMode != GamePlayMode.Single)
                    {
                        //片方が死んでいたら、もう片方に死ぬ状態を送る
                        if ((Player1Info.IsActive == false ||
                             Player1.PlayerObject.State.State == CharacterStateType.Destroy) &&
                            Player2Info.IsActive == true)
                        {
                            // If player 1 is gone or destroyed while player 2 is still active,
                            // player 2 is destroyed too; the branch below does the same for player
                            // 1. In two-player modes the players therefore fall together.
                            Player2Info.PlayerObject.ChangeState(CharacterStateType.Destroy);
                        }
                        else if (Player1Info.IsActive == true)
                        {
                            if (Player2Info.IsActive == false ||
                                 Player2.PlayerObject.State.State == CharacterStateType.Destroy)
                            {
                                Player1Info.PlayerObject.ChangeState(CharacterStateType.Destroy);
                            }
                        }
                    }

                    //両方真の場合はゲームオーバー処理
                    if (Player1Info.IsActive == false && Player2Info.IsActive == false)
                    {
                        // Both players inactive ends the game as a failure, with the game-over
                        // effect and sound.
                        isend = true;
                        endcount = StageEndEffectTime;
                        SetUIEffect(5);		//ゲームオーバー演出                    
                        isSuccess = false;
                    }

                    // Skipped while the result screen is up. When it closes, endcount is set to
                    // 5000, so stage end is checked five seconds later; before any result screen,
                    // endcount is 0 and the check runs every frame.
                    if (isViewResult == false)
                    {
                        endcount -= gameTime.ElapsedGameTime.Milliseconds;

                        if (endcount <= 0)
                        {
                            // The StageManager is checked first, so a networked host ends play
                            // from its own stage logic rather than from the StageFinder.
                            if (stagemanager != null && stagemanager.IsEnd == true)
                            {
                                isend = true;
                                endcount = StageEndEffectTime;
                                isSuccess = stagemanager.IsSuccess;

                                // In trial mode endcount is set to 0, so the next frame exits
                                // without showing the clear or game-over effect.
                                if (!Guide.IsTrialMode)
                                {
                                    if (stagemanager.IsSuccess == true)
                                    {
                                        SetUIEffect(6);		//ステージクリア演出
                                    }
                                    else
                                    {
                                        SetUIEffect(5);		//ゲームオーバー演出  
                                    }
                                }
                                else
                                    endcount = 0;


                            }
                            else if (stageFinder != null && stageFinder.IsEnd == true)
                            {
                                isend = true;
                                endcount = StageEndEffectTime;
                                isSuccess = stageFinder.IsSuccess;

                                if (!Guide.IsTrialMode)
                                {
                                    if (stageFinder.IsSuccess == true)
                                    {
                                        SetUIEffect(6);		//ステージクリア演出
                                    }
                                    else
                                    {
                                        SetUIEffect(5);		//ゲームオーバー演出  
                                    }
                                }
                                else
                                    endcount = 0;
                            }
                        }
                    }
                }

            }

            Player1Info.Update(gameTime);
            Player2Info.Update(gameTime);

            
            // ゲームコントローラ制御
            if (GameMain.Instance.GameOption.Player[0] != null)
            {
                // Controller indices are copied from the options every frame, so UI navigation
                // follows whichever pads are assigned to players 1 and 2.
                uimanager.GamePad1.Index = GameMain.Instance.GameOption.Player[0].Index;
            }
            if (GameMain.Instance.GameOption.Player[1] != null)
            {
                uimanager.GamePad2.Index = GameMain.Instance.GameOption.Player[1].Index;
            }

            //プレイヤーの前方にサークルエフェクトを表示
            if (Player1Info.IsActive == true && Player1Info.PlayerObject.State.State != CharacterStateType.Destroy)
            {
                // Places the circle 4 units along the player's facing by rotating (0,0,4) by the Y
                // angle: angle 0 adds (0,0,4), and π/2 adds about (4,0,0).
                Vector3 offset = new Vector3(0, 0, 4);
                Matrix rotation = Matrix.CreateRotationY(Player1Info.PlayerObject.State.Angle);
                offset = Vector3.Transform(offset, rotation);
                P1Circle1Effect.Position = Player1Info.PlayerObject.State.Position + offset;
                P1Circle1Effect.Update(gameTime);
                EffectRender.Add(P1Circle1Effect);
            }
            if (Player2Info.IsActive == true && Player2Info.PlayerObject.State.State != CharacterStateType.Destroy)
            {
                Vector3 offset = new Vector3(0, 0, 4);
                Matrix rotation = Matrix.CreateRotationY(Player2Info.PlayerObject.State.Angle);
                offset = Vector3.Transform(offset, rotation);
                P2Circle1Effect.Position = Player2Info.PlayerObject.State.Position + offset;
                P2Circle1Effect.Update(gameTime);
                EffectRender.Add(P2Circle1Effect);
            }

            //クリア演出
            if (isViewResult && resultscreen.ResultUI.Timer >= 5100)
            {
                // Once the result screen has run 5100 ms, the bonus moves into the score at up to
                // 50 points per frame. A bonus of 120 takes three frames: 50, 50 and 20.
                if (resultscreen.TotalBonusValue.Value > 0)
                {
                    int countscore = 50;
                    if (resultscreen.TotalBonusValue.Value < 50)
                    {
                        countscore = (int)resultscreen.TotalBonusValue.Value;
                    }
                    resultscreen.TotalBonusValue.Value -= countscore;

                    if (GameMain.Instance.GameOption.playMode == GamePlayMode.Single)
                    {
                        Player1Info.Score += countscore;
                    }
                    else
                    {
                        // In two-player modes the slice is halved only when player 1 is active.
                        // Two active players each get 25 from a 50 slice, while a lone player 2
                        // gets the full 50. Integer halving drops odd points: a last slice of 15
                        // gives each player 7.
                        if (Player1Info.IsActive == true)
                        {
                            countscore = countscore / 2;
                            Player1Info.Score += countscore;
                        }
                        if (Player2Info.IsActive == true)
                        {
                            Player2Info.Score += countscore;
                        }
                    }
                    
                    if (resultscreen.TotalBonusValue.Value < 0)
                    {
                        resultscreen.TotalBonusValue.Value = 0;
                    }
                }
                else
                {
                    // With the bonus used up, the screen closes, endcount gets a five-second hold
                    // before stage end is checked again, and the stage manager is released from
                    // its wait.
                    resultscreen.ResultUI.SetNamedFrame(resultscreen.CloseFrame);
                    isViewResult = false;
                    endcount = 5000;

                    if (stagemanager != null)
                        stagemanager.SetWait(false, 0);
                }
            }

            // The level number changes only after the level-up scene has disabled itself, at the
            // end of its animation. When the level reaches 50, the final scene is added and the
            // level view is hidden.
            if (isLevelAddEffect == true)
            {
                if (UIELevel.IsEnable == false)
                {
                    stagelevel++;
                    LevelCounter.Value = stagelevel;
                    isLevelAddEffect = false;

                    if (stagelevel >= 50)
                    {
                        uimanager.AddTask(LevelFinal);
                        LevelUI.IsEnable = false;
                    }
                }

                // One second into the animation, the animated counter switches to the next level.
                if (UIELevel.Timer > 1000)
                {
                    LevelCounterB.Value = stagelevel + 1;
                }
            }

            uimanager.Update(gameTime);

            //シールド関係
            if (!isend)
            {
                // The gauge and boss timer stop updating once the game has ended.
                UpdateShieldGauge();

                bosstimer.Updade(gameTime);
            }

            // Field break and camera run after characters and players have moved, so the camera
            // uses this frame's positions.
            UpdateFieldBreak(gameTime);

            //カメラ更新
            UpdateCamera(gameTime);
            
            particle.Update(gameTime);
            
            startcount++;

            //ネットワーク処理

            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            // Between flushes, MaxChain, SetShield, SetShieldMax and the character manager append
            // to the same writer. Each flush first adds the score and shield records, then the
            // character data.
            if (session != null)
            {
                bool SendPacket = false;

                framesSinceLastSend++;
                if (framesSinceLastSend >= framesBetweenPackets)
                {
                    SendPacket = true;
                    framesSinceLastSend = 0;
                }

                // パケット送信
                if (SendPacket)
                {
                    #region パケット送信
                    //共通処理
                    //スコアとボム
                    SyncUI();

                    //ホストのシールド値
                    SendShieldHost();

                    //キャラクターマネージャー側で送信を行う。
                    charaManager.SendNetwork(gameTime);


                    foreach (LocalNetworkGamer player in session.LocalGamers)
                    {

                        //キャラクターのデータを送る

                        if (pwriter != null && pwriter.Length > 0)
                        {

                            // Sent only when the writer holds data; InOrder delivery keeps packets
                            // in the order they were sent.
                            player.SendData(pwriter, SendDataOptions.InOrder);
                        }
                        #endregion
                    }
                }
            }
        }


        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Wave time and refraction are prepared before the screen clear and the
            // multiple-render-target pass that uses them.
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;

            //波みたいな描画の計算
            waveEffect.WaveOp_TimeAdvance(mainEffect, gameTime);

            //メインエフェクトの屈折を計算
            mainEffect.Refract_PrepareRender(gameTime);

            //画面クリア
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 1);

            //アンチエイリアス
            device.RenderState.MultiSampleAntiAlias = true;

            //多重レンダーターゲティング
            mgf.Begin();
            // View and projection come from the camera state set by UpdateCamera during this
            // frame's Update.
            mainEffect.CommonParam.View.SetValue(mainCamera.View);
            mainEffect.CommonParam.Projection.SetValue(mainCamera.Projection);
            mainEffect.CommonParam.NumBlend.SetValue(0);
            mainEffect.CommonParam.Time.SetValue(effectTimer);

            mainEffect.NormalDraw(gameTime);
            waveEffect.Draw(gameTime);

            EffectRender.View = mainCamera.View;
            EffectRender.Projection = mainCamera.Projection;
            EffectRender.Draw(gameTime);

            particle.View = mainCamera.View;
            particle.Projection = mainCamera.Projection;
            particle.Draw(gameTime);

            // Scene, sprite effects and particles are drawn between Begin and End. The fade
            // overlay and UI are drawn afterwards, so they appear on top.
            mgf.End();

            DrawFade();
            uimanager.Draw(gameTime);
        }

        private void UpdateCamera(GameTime gametime)
        {
            //カメラの後ろに張り付いてる座標は、キャラが倒れていている時も録画しておく必要がある
            //なのでプレイヤーが死んでいるときは座標する更新しない
            if (GameMain.Instance.GameOption.playMode == GamePlayMode.Multi)
            {
                // In local two-player mode the camera target is halfway between the players at
                // height 10, and BaseHeight grows with their distance. P1 at (0,0,0) and P2 at
                // (20,0,0) give length 20, target (10,10,0) and BaseHeight 20. If the players
                // share a position, the length is 0 and the target is player 1's position, which
                // avoids normalizing a zero vector.
                if (Player1.IsActive == true && Player2.IsActive == true)
                {
                    Vector3 lookat = Player2.PlayerObject.State.Position - Player1.PlayerObject.State.Position;

                    if (lookat.Length() > 0)
                    {
                        float len = lookat.Length();
                        lookat.Normalize();
                        lookat = lookat * (len / 2);
                        lookat.Y = 10;

                        mainCamera.SetLookAt(Player1.PlayerObject.State.Position + lookat);
                        mainCamera.BaseHeight = len;
                    }
                    else
                    {
                        mainCamera.SetLookAt(Player1.PlayerObject.State.Position);
                    }
                }
                else if (Player2.IsActive == true)
                {
                    mainCamera.SetLookAt(Player2.PlayerObject.State.Position);
                }
                else if (Player1.IsActive == true)
                {
                    mainCamera.SetLookAt(Player1.PlayerObject.State.Position);
                }

            }
            else if (GameMain.Instance.GameOption.playMode == GamePlayMode.MultiLive)
            {
                // In online play each machine follows its own player: the client follows player 2
                // and the server follows player 1. If no branch sets a target, the camera keeps
                // its previous one.
                if (GameMain.Instance.GameOption.sessionMode == SessionMode.Client && Player2.IsActive == true)
                    mainCamera.SetLookAt(Player2.PlayerObject.State.Position);
                else if (GameMain.Instance.GameOption.sessionMode == SessionMode.Server && Player1.IsActive == true)
                    mainCamera.SetLookAt(Player1.PlayerObject.State.Position);
            }
            else if (Player1.IsActive == true)
            {
                mainCamera.SetLookAt(Player1.PlayerObject.State.Position);
            }
            //視点位置情報を注視点の位置に反映させる
            mainCamera.Update(gametime);
        }



        /// <summary>
        /// id selects the effect: 0 start, 1 level-up, 2 warning, 3 boss, 4 boss clear, 5 game over
        /// with its sound, 6 nothing, 7 the bonus result screen. Any other value does nothing.
        /// </summary>
        public void SetUIEffect(int id)
        {
            switch (id)
            {
                //開始
                case 0:
                    uimanager.AddTask(UIEStart);
                    break;
                //進行
                case 1:
                    AddLevel();
                    break;
                //警告
                case 2:
                    uimanager.AddTask(UIEWarning);
                    ChangeFrameState(FrameState.Warning);
                    break;
                //ボス
                case 3:
                    uimanager.AddTask(UIEBoss);
                    break;
                //ボスクリア
                case 4:
                    uimanager.AddTask(UIEClear);
                    break;
                //ゲームオーバー
                case 5:
                    SoundManager.Play(OctSE.Game_Over);
                    uimanager.AddTask(UIEGameOver);
                    break;
                //ステージクリア
                case 6:
                    break;
                //クリアディレイ
                case 7:
                    // The result screen opens only if at least one boss was destroyed this stage;
                    // otherwise id 7 has no effect.
                    if (bossdestroy > 0)
                    {
                        resultscreen.ResultUI.SetNamedFrame(resultscreen.OpenFrame);
                        uimanager.AddTask(resultscreen.ResultUI);

                        isViewResult = true;

                        // Fills the screen from the stage tallies and clears them, then holds the
                        // stage manager until Update finishes the count-up.
                        SetResultScore();

                        if (stagemanager != null)
                            stagemanager.SetWait(true, -2);
                    }
                    break;

            }
        }

        // ==============================================================
        private void UpdateFieldBreak(GameTime gametime)
        {
            if (isfieldbreak == true)
            {
                // Lifts every active player to FieldBreakHeight and marks the field broken;
                // PlayerFall then lowers them over the following frames.
                if (Player1.IsActive == true) Player1.PlayerObject.State.Position.Y = FieldBreakHeight;
                if (Player2.IsActive == true) Player2.PlayerObject.State.Position.Y = FieldBreakHeight;

                Field.IsFieldbreak = true;

                FieldBreakEffect.Reset();
                FieldBreakEffect.Position = new Vector3(0, FieldBreakHeight, 0);

                //タイマーはGameTasks側でセットする
                FieldBreakEffect.Timer = gametime.TotalGameTime.Milliseconds;
                // TotalGameTime.Milliseconds is only the millisecond part of the total time, from
                // 0 to 999.
                FieldBreakEffect.Sequence = seqFieldBreak;    
                EffectRender.Add(FieldBreakEffect);

                isfieldbreak = false;
                ChangeFrameState(FrameState.BreakStart);
            }

            // Runs every frame, not only on break frames, so players keep descending after the
            // flag has been cleared.
            PlayerFall(Player1);
            PlayerFall(Player2);
        }

        private void PlayerFall(PlayerInfo info)
        {
            // Lowers an active player by 23 per frame while above 10 and while Field.StopCount is
            // not positive. From 1010 this takes 44 frames: after 43 steps the player is at 21,
            // and the 44th step ends at −2. Reaching 10 or below plays the break-end frame and
            // clears the field's break flag.
            if (info.IsActive == true)
                if (info.PlayerObject.State.Position.Y > 10 && Field.StopCount <= 0)
                {
                    info.PlayerObject.State.Position.Y -= 23f;

                    if (info.PlayerObject.State.Position.Y <= 10)
                    {
                        ChangeFrameState(FrameState.BreakEnd);
                        Field.IsFieldbreak = false;
                    }
                }
        }

        /// <summary>
        /// Starts a fade of the overlay alpha from start to end over time milliseconds, counted as
        /// 60 frames per second. The step is (end − start) divided by time×60/1000, both integer
        /// divisions. For 0 to 255 over 1000 ms that is 60 frames and a step of 4, so the alpha
        /// reaches 252 after 63 draws and clamps to 255 on the 64th. time must be at least 17 so
        /// the frame count is not zero.
        /// </summary>
        public void SetFade(int start, int end, int time)
        {
            isfade = true;
            fadelevel = start;
            fadeend = end;
            fadetime = time;
            fadeendtime = time;
            fadecount = (end - start) / ((time * 60) / 1000);
        }

        private void DrawFade()
        {
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;

            if (isfade == true)
            {
                //フェードアウトカウント
                fadelevel += fadecount;
                // The level may overshoot fadeend by up to one step; it is clamped back, which
                // ends the fade. With a step of 0, isfade stays set.
                if (fadecount < 0)
                {
                    if (fadeend > fadelevel)
                    {
                        fadelevel = fadeend;
                        isfade = false;
                    }
                }
                else if (fadecount > 0)
                {
                    if (fadeend < fadelevel)
                    {
                        fadelevel = fadeend;
                        isfade = false;
                    }
                }
            }

            // The overlay is drawn every frame, even with no fade active; at alpha 0 it is
            // invisible. The byte cast keeps only the low eight bits, so fadelevel must stay
            // within 0 to 255.
            fadesprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);
            fadesprite.Draw(blackMatImage, new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height), new Color(255, 255, 255, (byte)fadelevel));
            fadesprite.End();
            
        }

        /// <summary>
        /// A client only forwards n to the host as a signed byte. The host, or a game with no
        /// session, adds n to the cap, clamps it to 10..100, and shows the rumble frame on a
        /// decrease. For example, a cap of 30 with n = −25 becomes 10.
        /// </summary>
        public void SetShieldMax(int n)
        {
            //ネットワーク
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            PacketWriter packetWriter = GameTask.Instance.PacketWriter;
            if(session != null && !session.IsHost)
            {
                packetWriter.Write((Byte)GamePacketType.UpdateShieldRemit);
                packetWriter.Write((sbyte)n);
            }
            else
            {
                shieldmax += n;

                if (shieldmax < 10.0f)
                {
                    shieldmax = 10.0f;
                }
                else if (shieldmax > 100.0f)
                {
                    shieldmax = 100.0f;
                }

                if (0 > n)
                    shieldgauge.ShieldUI.SetNamedFrame(shieldgauge.RanbleFrame);
            }

            // Runs on both paths, so a client immediately trims its local shield to its current
            // cap.
            if (shield > shieldmax)
            {
                shield = shieldmax;
            }
        }

        /// <summary>
        /// n is damage: a positive n lowers the shield. On the host or locally, reaching 0 sets a
        /// 120-frame recovery pause, and a single hit of 10 or more sets a 90-frame pause. Smaller
        /// hits leave the pause unchanged. A client only sends n to the host.
        /// </summary>
        public void SetShield(int n)
        {
            //ネットワーク
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            PacketWriter packetWriter = GameTask.Instance.PacketWriter;
            if (session != null && !session.IsHost)
            {
                packetWriter.Write((Byte)GamePacketType.UpdateShield);
                // The sbyte cast wraps any n outside −128..127.
                packetWriter.Write((sbyte)n);
            }
            else
            {
                shield -= n;

                if (shield <= 0.0f)
                {
                    shield = 0.0f;
                    shieldRecovery = 120;
                }
                else if (n >= 10)
                {
                    shieldRecovery = 90;
                }
            }
            
        }

        //受け取った値を書き込むだけ
        public void SyncShield(int max, int n)
        {
            // Compares against the old cap before overwriting it, so the rumble frame plays when
            // the host has lowered the cap.
            if (shieldmax > max)
                shieldgauge.ShieldUI.SetNamedFrame(shieldgauge.RanbleFrame);

            shieldmax = max;
            shield = n;

            if (shield <= 0.0f)
            {
                shield = 0.0f;
                shieldRecovery = 120;
            }
            else if (shield >= 10)
            {
                shieldRecovery = 120;
            }
        }

        private void UpdateShieldGauge()
        {
            //バーが徐々に動く（回復はすぐ）
            if (shieldDraw < shield)
            {
                // The displayed bar drops one unit per frame toward shield but rises at once. A
                // drop from 50 to 45 shows 49, 48, 47, 46 and 45 on successive frames.
                shieldDraw = shield;
            }
            else if (shieldDraw > shield)
            {
                shieldDraw -= 1;

                if (shieldDraw < shield)
                {
                    shieldDraw = shield;
                }
            }

            // The displayed cap slides down the same way; an increase is shown immediately.
            if (shieldmaxdraw > shieldmax)
            {
                shieldmaxdraw -= 1.0f;

                if (shieldmaxdraw < shieldmax)
                {
                    shieldmaxdraw = shieldmax;
                }
            }
            else
            {
                shieldmaxdraw = shieldmax;
            }


            // attacked is true while any active player still has invincibility frames, and it
            // selects the damage frame.
            bool attacked = false;
            if ((Player1.IsActive == true && Player1.PlayerObject.State.InvincibleCount > 0) ||
                (Player2.IsActive == true && Player2.PlayerObject.State.InvincibleCount > 0))
            {
                attacked = true;
            }

            // Down means player 1 is inactive or destroyed in single play, or either player is in
            // two-player play.
            bool isPlayerDown = true;
            if (GameMain.Instance.GameOption.playMode == GamePlayMode.Single)
            {
                if (Player1.IsActive == true && Player1.PlayerObject.State.State != CharacterStateType.Destroy)
                {
                    isPlayerDown = false;
                }
            }
            else
            {
                if (Player1.IsActive == true && Player1.PlayerObject.State.State != CharacterStateType.Destroy &&
                   Player2.IsActive == true && Player2.PlayerObject.State.State != CharacterStateType.Destroy)
                {
                    isPlayerDown = false;
                }
            }

            //ダメージ時
            if (attacked == true)
            {
                // Priority is damage, then low shield, then normal. Normal is chosen only once the
                // bar has caught up, so the damage or zero frame stays while the bar drains.
                ChangeFrameState(FrameState.Damage);
            }
            else if (shield < 10)
            {
                ChangeFrameState(FrameState.Zero);
            }
            else if (shieldDraw == shield)
            {
                ChangeFrameState(FrameState.Normal);
            }

            //回復
            if (shieldRecovery <= 0 && isPlayerDown == false)
            {
                // Regenerates 2/6 per frame above 40 and 1.5/6 at or below 40; from 0 to 40 at
                // 0.25 per frame takes 160 frames.
                shield += (shield > 40f) ? 2.0f / 6f : 1.5f / 6f;
                if (shield > shieldmax)
                {
                    shield = shieldmax;
                }
            }

            // While players are down, both the cap and its displayed value return to 100 at once.
            if (isPlayerDown == true)
            {
                shieldmaxdraw = 100.0f;
                shieldmax = 100.0f;
            }

            // Counts the recovery pause down by one per frame, stopping at 0.
            shieldRecovery--;
            if (shieldRecovery < 0)
            {
                shieldRecovery = 0;
            }

            if (shieldmaxdraw != shieldmax)
            {
                shieldgauge.BG2.Visible = true;
            }

            shieldgauge.Value.Value = shield;
            shieldgauge.BG.Value = shieldDraw;
            shieldgauge.DrawValue.Value = shieldDraw;
            // RemitValue shows the part of the cap that has been removed; a displayed cap of 70
            // shows 30.
            shieldgauge.RemitValue.Value = 100.0f - shieldmaxdraw;
        }
        
        private void ChangeFrameState(FrameState state)
        {
            // A request for the current state does nothing, so calling this every frame from
            // UpdateShieldGauge does not restart the animation.
            if (state != framestate)
            {
                switch (state)
                {
                    case FrameState.Normal:
                        MainUI.SetNamedFrame(NFFrameNormal);
                        framestate = state;
                        break;
                    case FrameState.Zero:
                        MainUI.SetNamedFrame(NFFrameZero);
                        framestate = state;
                        break;
                    case FrameState.Warning:
                        MainUI.SetNamedFrame(NFFrameWarning);
                        // Recording Normal after a one-shot frame makes the next Normal request a
                        // no-op, so the animation runs to its end, while Zero or Damage can still
                        // interrupt it.
                        framestate = FrameState.Normal;
                        break;
                    case FrameState.BreakStart:
                        MainUI.SetNamedFrame(NFFrameBreakStart);
                        framestate = FrameState.Normal;
                        break;
                    case FrameState.BreakEnd:
                        MainUI.SetNamedFrame(NFFrameBreakEnd);
                        framestate = FrameState.Normal;
                        break;
                    case FrameState.Damage:
                        MainUI.SetNamedFrame(NFFrameDamage);
                        framestate = state;
                        break;
                }
            }
        }

        /// <summary>
        /// 全体情報を同期
        /// </summary>
        public void SyncUI()
        {
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            PacketWriter packetWriter = GameTask.Instance.PacketWriter;
            //スコアとボム
            if (session != null)
            {
                packetWriter.Write((Byte)GamePacketType.SyncUI);
                // The host sends player 1's score and bombs, and a client sends player 2's. The
                // bomb count is truncated to a byte.
                PlayerInfo player = session.IsHost ? Player1 : Player2;
                packetWriter.Write((Int32)player.Score);
                packetWriter.Write((Byte)player.Bomb);
            }
        }

        public void SendShieldHost()
        {
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            PacketWriter packetWriter = GameTask.Instance.PacketWriter;
            if (session != null)
            {
                if (session.IsHost)
                {
                    // Only the host reports the shield. Both values are cast to byte, which drops
                    // the fraction: 37.8 is sent as 37.
                    packetWriter.Write((Byte)GamePacketType.ShieldGauge);
                    packetWriter.Write((Byte)shieldmax);
                    packetWriter.Write((Byte)shield);
                }
            }
        }

        public void AddLevel()
        {
            // Nothing happens at level 50. The step to 50 plays the final-level scene instead of
            // the normal one; otherwise the animated counter starts at the current level and
            // Update changes it after 1000 ms.
            if (stagelevel < 50)
            {
                if (stagelevel + 1 >= 50)
                {
                    uimanager.AddTask(LevelFinalB);
                }
                else
                {
                    uimanager.AddTask(UIELevel);
                    LevelCounterB.Value = stagelevel;
                }
                isLevelAddEffect = true;
            }
        }

        private void SetResultScore()
        {
            resultscreen.StageBossCountValue.Value = bossdestroy;
            resultscreen.StageBossScoreValue.Value = bossscore;
            resultscreen.MaxChainCountValue.Value = maxchain;
            // Chain bonus is 50 per link and time bonus 100 per unit. Boss score 3000, chain 12
            // and time 30 give 600 and 3000, for a total of 6600.
            resultscreen.MaxChainScoreValue.Value = maxchain * 50;
            resultscreen.TimeCountValue.Value = timebonus;
            resultscreen.TimeScoreValue.Value = timebonus * 100;
            resultscreen.TotalBonusValue.Value = resultscreen.StageBossScoreValue.Value +
                resultscreen.MaxChainScoreValue.Value + resultscreen.TimeScoreValue.Value;

            // Offers this stage's chain to the session record before the per-stage values are
            // cleared.
            TotalMaxChain = maxchain;

            // Fields are written directly here; setting maxchain to 0 through its property would
            // be ignored, because that setter only raises.
            bossscore = 0;
            bossdestroy = 0;
            maxchain = 0;
            timebonus = 0;
        }
    }
}
