/*
 * Runs the title screen: it loads a UI layout, links its menu, lobby, search and help scenes, and
 * each frame turns gamepad input and button pushes into a choice of next scene or an exit.
 * Initialize builds the scene and button adapters and hooks creation callbacks. The lobby and
 * search callbacks start CreateLobbyEvent or SerchLobbyEvent on a background thread, but only
 * while NetworkThread is null, and those methods set it back to null when they finish. Update
 * handles one button action per frame through an else-if chain, copies the network session's
 * gamers into the lobby widgets, and then runs a fade once isEnd is set. After that it either sets
 * isExiting with NextScene or exits the game, and the message box callbacks return the UI to the
 * Live selection scene after errors.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using OctagonLibrary;
using OctagonLibrary.UI;

using System.Globalization;
using System.Threading;

using OctagonLibrary.Text;

namespace Octagon.Title
{
    /// <summary>
    /// The constructor only sets sceneID, and NextScene reports the scene chosen in Update once the
    /// fade finishes and isExiting is set.
    /// </summary>
    public class TitleScene : Scene
    {
        private ContentManager content;
        private SpriteFont font;

        /// <summary>
        /// Holds the lobby creation or search thread while it runs. A new thread starts only when
        /// this is null, each thread method resets it to null itself, and the cancel path in Update
        /// joins it before disconnecting.
        /// </summary>
        private Thread NetworkThread = null;
        /// <summary>
        /// CreateLobbyEvent copies this into SessionOption.isInvite. The invite lobby callback sets
        /// it to true and the normal lobby callback sets it to false, both before Start, so the
        /// thread reads the value chosen for its own lobby.
        /// </summary>
        private bool isInviteMode = false;

        /// <summary>
        /// When set along with isEnd, the end of the fade calls GameMain.Instance.Exit instead of
        /// leaving through nextScene. Only the return-to-arcade buttons set it, and only outside
        /// trial mode.
        /// </summary>
        private bool GameExit = false;

        /// <summary>
        /// Once true, Update advances alphaTimer every frame. It also stops the PressStart callback
        /// from resetting the pad requirement and stops the all-ready check from starting a network
        /// game a second time.
        /// </summary>
        private bool isEnd = false;
        /// <summary>
        /// Set when a lobby or search cancel button is pushed, which suppresses the lost-host error
        /// box for clients. SerchLobbyEvent clears it after a successful search.
        /// </summary>
        private bool isChancel = false;
        /// <summary>
        /// Holds the trial state seen on the previous frame, so Update can tell when
        /// Guide.IsTrialMode changes and relink the matching main menu.
        /// </summary>
        private bool prevTrialState; // v1.3.0

        /// <summary>
        /// True once a game invite has been shown, or when the scene was entered from an invite.
        /// While it is true, the friends check in Update does not re-enable the Invite button, and
        /// ILobbyBack clears it.
        /// </summary>
        private bool isInvite = false;

        /// <summary>
        /// Fade counter that rises from 0 and is clamped at 255. Each frame adds the elapsed
        /// milliseconds divided by 3, so the fade takes about 765 ms whatever the frame rate.
        /// </summary>
        private float alphaTimer = 0;

        // UIBase
        private UIData uidata;
        /// <summary>
        /// Only BGScene and one of LobbyScene or PressStartScene are added as tasks. The other
        /// scenes are registered through SetLinkScene and reached by name with ChangeScene.
        /// </summary>
        private UIManager uimanager;

        private UISceneAdapter BGScene;
        private UINodeAdapter TitleNode;
        private UINodeAdapter CopylightNode;

        private UISceneAdapter MainMenuScene;
        private UISceneAdapter PressStartScene;
        private UISceneAdapter MultiPlayScene;
        private UISceneAdapter LiveSelectScene;
        private UISceneAdapter LocalLobbyScene;
        private UISceneAdapter InviteLobbyScene;
        private UISceneAdapter LobbyScene;
        private UISceneAdapter SerchScene;
        private UISceneAdapter ErrorScene;

        private UISceneAdapter Help_p1;
        private UISceneAdapter Help_p2;
        private UISceneAdapter Help_p3;
        private UISceneAdapter Help_p4;
        private UISceneAdapter Help_p5;
        private UISceneAdapter Help_p6;

        private UIButtonNodeAdapter PressString;
        private UIButtonNodeAdapter SinglePlay;

        // v1.5.4 #60
        private UIButtonNodeAdapter LeaderBoards;

        private UIButtonNodeAdapter LocalMultiPlay;

        private UIButtonNodeAdapter ReturnToArcade;

        private UIButtonNodeAdapter LocalLobbyBack;
        private UIButtonNodeAdapter MainMenuBack;
        private UIButtonNodeAdapter MuiliPlayer;
        private UIButtonNodeAdapter CreateLobby;
        private UIButtonNodeAdapter SerchLobby;
        private UIButtonNodeAdapter InviteFriend;

        private UIButtonNodeAdapter LobbyCancel;
        private UIButtonNodeAdapter ILobbyCancel;
        private UIButtonNodeAdapter SerchCancel;

        /// <summary>
        /// Widgets of the network lobby: P1 shows the host and P2 shows the other gamer. Update
        /// clears and refills them from the session every frame.
        /// </summary>
        private UITextNodeAdapter LobbyP1Text;
        private UITextNodeAdapter LobbyP2Text;
        private UINodeAdapter LobbyP1Voice;
        private UINodeAdapter LobbyP2Voice;
        private UINodeAdapter LobbyP1Check;
        private UINodeAdapter LobbyP2Check;
        private UIButtonNodeAdapter LobbyRedy;

        /// <summary>
        /// Local two-player lobby widgets, filled from GameOption.Player[0] and Player[1] rather
        /// than from a network session.
        /// </summary>
        private UITextNodeAdapter LLobbyP1Text;
        private UITextNodeAdapter LLobbyP2Text;

        private UINodeAdapter LLobbyP1Check;
        private UINodeAdapter LLobbyP2Check;
        private UIButtonNodeAdapter LLobbyRedy;

        /// <summary>
        /// Invite lobby widgets, laid out like the LobbyScene set. Update writes the same session
        /// values into both sets.
        /// </summary>
        private UITextNodeAdapter ILobbyP1Text;
        private UITextNodeAdapter ILobbyP2Text;
        private UINodeAdapter ILobbyP1Voice;
        private UINodeAdapter ILobbyP2Voice;
        private UINodeAdapter ILobbyP1Check;
        private UINodeAdapter ILobbyP2Check;
        private UIButtonNodeAdapter ILobbyRedy;
        private UIButtonNodeAdapter ILobbyInvite;
        private UIButtonNodeAdapter ILobbyBack;

        // v1.2.0 add
        private UISceneAdapter MainMenuTrial;
        private UIButtonNodeAdapter SinglePlayTrial;
        private UIButtonNodeAdapter UnlockFullGame;
        private UIButtonNodeAdapter ReturnToArcadeTrial; // v1.3.0 #43

        /// <summary>
        /// Starts as Title and is changed to PlayGame, Score or GameOver before isEnd is set. It is
        /// read by the caller only after isExiting becomes true.
        /// </summary>
        private SceneID nextScene = Octagon.SceneID.Title;
        public SceneID NextScene
        {
            get { return nextScene; }
        }

        // v1.5.4 #61
        private LocalizedTextDictionary textlist;

        /// <summary>
        /// Content and UI are not built here. Initialize must run before Update or Draw, since both
        /// use uimanager.
        /// </summary>
        public TitleScene()
        {
            sceneID = (int)Octagon.SceneID.Title;
        }

        /// <summary>
        /// Resets the per-visit flags, loads the font and UI layout, builds every adapter,
        /// registers the link scenes and callbacks, then picks the starting scene depending on
        /// whether the game was entered through an invite.
        /// </summary>
        public override void Initialize()
        {
            isInvite = false;
            GameExit = false;
            isEnd = false;
            alphaTimer = 0;
            // Tips start off here. They are switched on later for network games and for local
            // two-player games under Japanese culture.
            GameMain.Instance.GameOption.viewTipes = false;

            GameMain.Instance.NeedSigneinCheck = true;
            GameMain.Instance.GameOption.needGamePad = 0;

            // A separate ContentManager lets Destroy unload this scene's font and UI data without
            // touching GameMain's own content.
            content = new ContentManager(GameMain.Instance.Services);
            content.RootDirectory = GameMain.Instance.Content.RootDirectory;

            font = content.Load<SpriteFont>("UIGothic");

            // The scenes and nodes are looked up by name in this loaded layout. Every later
            // Scenes[...] and Adapters[...] key must exist in it.
            uidata = content.Load<UIData>("UI/Titie_Menu");

            // v1.4.0 #50
            uidata.TextList = GameMain.Instance.LocalizedText;

            // The manager draws on the shared graphics device and later receives player one's pad
            // index for both of its gamepad inputs.
            uimanager = new UIManager(GameMain.Instance.GraphicsDevice);


            BGScene = new UISceneAdapter(uidata.Scenes["TitleBG"]);
            TitleNode = BGScene.Adapters["Title"];
            CopylightNode = BGScene.Adapters["Copyright"];

            // The background runs as a task of its own next to whichever menu scene is added at
            // the end of Initialize.
            uimanager.AddTask(BGScene);

            uidata.Font = font;

            MainMenuScene = new UISceneAdapter(uidata.Scenes["MainMenu"]);
            PressStartScene = new UISceneAdapter(uidata.Scenes["PressStart"]);
            MultiPlayScene = new UISceneAdapter(uidata.Scenes["MultiPlayer"]);
            LiveSelectScene = new UISceneAdapter(uidata.Scenes["XboxLiveGame"]);
            LobbyScene = new UISceneAdapter(uidata.Scenes["Lobby"]);
            SerchScene = new UISceneAdapter(uidata.Scenes["SerchLobbyDialog"]);
            ErrorScene = new UISceneAdapter(uidata.Scenes["SerchErrorDialog"]);

            InviteLobbyScene = new UISceneAdapter(uidata.Scenes["InviteLobby"]);
            LocalLobbyScene = new UISceneAdapter(uidata.Scenes["LocalLobby"]);

            // The local lobby starts empty, with checks hidden, names blank and Ready disabled.
            // Update repeats the same reset when LocalLobbyBack is pushed.
            LocalLobbyBack = (UIButtonNodeAdapter)LocalLobbyScene.Adapters["Back"];
            LLobbyP1Text = (UITextNodeAdapter)LocalLobbyScene.Adapters["TagName1"];
            LLobbyP2Text = (UITextNodeAdapter)LocalLobbyScene.Adapters["TagName2"];

            LLobbyP1Check = LocalLobbyScene.Adapters["Redy1"];
            LLobbyP2Check = LocalLobbyScene.Adapters["Redy2"];
            LLobbyRedy = (UIButtonNodeAdapter)LocalLobbyScene.Adapters["Redy"];
            LLobbyP1Check.NodeData.Visible = false;
            LLobbyP2Check.NodeData.Visible = false;
            LLobbyP1Text.Text = "";
            LLobbyP2Text.Text = "";
            LLobbyRedy.Enable = false;

            // v1.5.4 #60
            LeaderBoards = (UIButtonNodeAdapter)MainMenuScene.Adapters["LeaderBoards"];

            // v1.4.0 #53
            PressString = (UIButtonNodeAdapter)PressStartScene.Adapters["String"];
            // Each adapter is found by node name and cast. If the layout holds a different adapter
            // type under that name, the cast throws InvalidCastException.
            SinglePlay = (UIButtonNodeAdapter)MainMenuScene.Adapters["SinglePlayer"];
            MuiliPlayer = (UIButtonNodeAdapter)MainMenuScene.Adapters["MultiPlayer"];
            LocalMultiPlay = (UIButtonNodeAdapter)MultiPlayScene.Adapters["LocalGame"];
            ReturnToArcade = (UIButtonNodeAdapter)MainMenuScene.Adapters["ReturnToArcade"];

            CreateLobby = (UIButtonNodeAdapter)LiveSelectScene.Adapters["CreateLobbyMatch"];
            SerchLobby = (UIButtonNodeAdapter)LiveSelectScene.Adapters["QuickMatch"];
            InviteFriend = (UIButtonNodeAdapter)LiveSelectScene.Adapters["InviteFriend"];

            MainMenuBack = (UIButtonNodeAdapter)MainMenuScene.Adapters["Back"];

            LobbyCancel = (UIButtonNodeAdapter)LobbyScene.Adapters["Back"];
            ILobbyCancel = (UIButtonNodeAdapter)InviteLobbyScene.Adapters["Back"];
            SerchCancel = (UIButtonNodeAdapter)SerchScene.Adapters["Back"];

            LobbyP1Text = (UITextNodeAdapter)LobbyScene.Adapters["TagName1"];
            LobbyP2Text = (UITextNodeAdapter)LobbyScene.Adapters["TagName2"];
            LobbyP1Voice = LobbyScene.Adapters["Voice1"];
            LobbyP2Voice = LobbyScene.Adapters["Voice2"];
            LobbyP1Check = LobbyScene.Adapters["Redy1"];
            LobbyP2Check = LobbyScene.Adapters["Redy2"];
            LobbyRedy = (UIButtonNodeAdapter)LobbyScene.Adapters["Redy"];

            ILobbyP1Text = (UITextNodeAdapter)InviteLobbyScene.Adapters["TagName1"];
            ILobbyP2Text = (UITextNodeAdapter)InviteLobbyScene.Adapters["TagName2"];
            ILobbyP1Voice = InviteLobbyScene.Adapters["Voice1"];
            ILobbyP2Voice = InviteLobbyScene.Adapters["Voice2"];
            ILobbyP1Check = InviteLobbyScene.Adapters["Redy1"];
            ILobbyP2Check = InviteLobbyScene.Adapters["Redy2"];
            ILobbyRedy = (UIButtonNodeAdapter)InviteLobbyScene.Adapters["Redy"];
            ILobbyInvite = (UIButtonNodeAdapter)InviteLobbyScene.Adapters["Invite"];
            ILobbyBack = (UIButtonNodeAdapter)InviteLobbyScene.Adapters["Back"];

            // v1.2.0 add
            MainMenuTrial = new UISceneAdapter(uidata.Scenes["MainMenuTrial"]);
            // The trial menu has its own SinglePlayer and ReturnToArcade buttons. Update treats
            // them the same as the full menu's buttons in the same else-if branches.
            SinglePlayTrial = (UIButtonNodeAdapter)MainMenuTrial.Adapters["SinglePlayer"];
            UnlockFullGame = (UIButtonNodeAdapter)MainMenuTrial.Adapters["Unlock"];
            ReturnToArcadeTrial = (UIButtonNodeAdapter)MainMenuTrial.Adapters["ReturnToArcade"];
            // The trial menu takes the scene name "MainMenu", the same name the full menu is
            // reached by. Which of the two is linked is chosen by trial mode after the callbacks
            // below.
            MainMenuTrial.NodeData.Name = "MainMenu";

            Help_p1 = new UISceneAdapter(uidata.Scenes["Help_p1"]);
            Help_p2 = new UISceneAdapter(uidata.Scenes["Help_p2"]);
            Help_p3 = new UISceneAdapter(uidata.Scenes["Help_p3"]);
            Help_p4 = new UISceneAdapter(uidata.Scenes["Help_p4"]);
            Help_p5 = new UISceneAdapter(uidata.Scenes["Help_p5"]);
            Help_p6 = new UISceneAdapter(uidata.Scenes["Help_p6"]);

            // These static registrations let scenes switch to one another by name. Names used
            // later with ChangeScene are "Lobby", "XboxLiveGame", "SerchErrorDialog",
            // "MultiPlayer" and "MainMenu".
            UISceneAdapter.SetLinkScene(PressStartScene);
            UISceneAdapter.SetLinkScene(MultiPlayScene);
            UISceneAdapter.SetLinkScene(LiveSelectScene);
            UISceneAdapter.SetLinkScene(LobbyScene);
            UISceneAdapter.SetLinkScene(SerchScene);
            UISceneAdapter.SetLinkScene(ErrorScene);
            UISceneAdapter.SetLinkScene(InviteLobbyScene);
            UISceneAdapter.SetLinkScene(LocalLobbyScene);

            UISceneAdapter.SetLinkScene(Help_p1);
            UISceneAdapter.SetLinkScene(Help_p2);
            UISceneAdapter.SetLinkScene(Help_p3);
            UISceneAdapter.SetLinkScene(Help_p4);
            UISceneAdapter.SetLinkScene(Help_p5);
            UISceneAdapter.SetLinkScene(Help_p6);


            // ロビー作成の関数
            SerchScene.CreateCallBack = new UICallBack(() =>
            {
                // When the search dialog is created, the lobby search starts on a background
                // thread so Update keeps running. A second thread is not started while one is
                // still held in NetworkThread.
                if (NetworkThread == null)
                {
                    NetworkThread = new Thread(SerchLobbyEvent);
                    NetworkThread.Start();
                }
            });
            // For the invite lobby, isInviteMode is set to true before the thread starts, so
            // CreateLobbyEvent asks for an invite session.
            InviteLobbyScene.CreateCallBack = new UICallBack(() =>
            {
                if (NetworkThread == null)
                {
                    isInviteMode = true;
                    NetworkThread = new Thread(CreateLobbyEvent);
                    NetworkThread.Start();
                }
            });
            // Same as the invite lobby callback, but with isInviteMode false for a normal lobby.
            LobbyScene.CreateCallBack = new UICallBack(() =>
            {
                if (NetworkThread == null)
                {
                    isInviteMode = false;
                    NetworkThread = new Thread(CreateLobbyEvent);
                    NetworkThread.Start();
                }
            });
            PressStartScene.CreateCallBack = new UICallBack(() =>
                {
                    // Returning to the press-start screen drops the pad requirement to 0 and asks
                    // for a sign-in check, so any controller can claim player one again. This is
                    // skipped once the scene is fading out.
                    if (!isEnd)
                    {
                        GameMain.Instance.SetNeedGamePad(0);
                        GameMain.Instance.NeedSigneinCheck = true;
                    }
                });
            // Only one main menu is linked, depending on trial mode. prevTrialState then records
            // that mode so Update can react when it changes.
            if (Guide.IsTrialMode)
            {
                // v1.2.0
                UISceneAdapter.SetLinkScene(MainMenuTrial);
            }
            else
            {
                UISceneAdapter.SetLinkScene(MainMenuScene);
            }
            prevTrialState = Guide.IsTrialMode; // v1.3.0

            // An accepted invite goes straight to the network lobby and skips the press-start
            // screen. The Invite button is disabled and isInvite is set so the friends check
            // cannot turn it back on. The LobbyScene callback then runs CreateLobbyEvent, which
            // sets the session mode to Client.
            if (GameMain.Instance.GameOption.isInvite)
            {
                uimanager.AddTask(LobbyScene);

                ILobbyInvite.Enable = false;
                isInvite = true;
            }
            else
            {
                uimanager.AddTask(PressStartScene);
            }

            switch (GameMain.Instance.GameOption.needGamePad)
            {
                case 2:
                    GameMain.Instance.GameOption.needGamePad = 2;
                    GameMain.Instance.GameOption.Player[1] = null;
                    break;
                default:
                    break;
            }
            // The title music starts before base.Initialize runs.
            SoundManager.Play(OctSE.bgm_12);
            base.Initialize();
        }

        /// <summary>
        /// Unloads everything loaded through this scene's ContentManager, meaning the font and UI
        /// data, then disposes the manager itself.
        /// </summary>
        public override void Destroy()
        {
            content.Unload();
            content.Dispose();
            base.Destroy();
        }

        /// <summary>
        /// While the Guide overlay is visible, Update returns at once, so no UI, input, lobby or
        /// NetworkSession.Update work happens on that frame. Otherwise the order is: UI update,
        /// trial swap, pad claim, one button action, invite button state, lost-host check, session
        /// mirror, then the fade.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (Guide.IsVisible)
            {
                return;
            }

            uimanager.Update(gameTime);

            // v1.2.0 trial
            if (Guide.IsTrialMode != prevTrialState)
            {
                // When the trial state changes, for example after the full game is bought, the
                // other menu is linked. If the trial menu is on screen, ChangeScene("MainMenu")
                // moves to the newly linked one.
                if (Guide.IsTrialMode)
                {
                    // v1.2.0
                    UISceneAdapter.SetLinkScene(MainMenuTrial);
                }
                else
                {
                    UISceneAdapter.SetLinkScene(MainMenuScene);
                }
                if (MainMenuTrial.IsEnable)
                {
                    MainMenuTrial.ChangeScene("MainMenu");
                }
            }
            prevTrialState = Guide.IsTrialMode; // v1.3.0

            if (!Guide.IsVisible && !isEnd && !PressStartScene.IsEnable && !Guide.IsTrialMode)
            {
                var storageDevice = GameMain.Instance.StorageDevice;
            }

            if (PressStartScene.IsEnable || GameMain.Instance.GameOption.isInvite)
            {
                // The first pad, checked from One to Four, that holds Start or A becomes player
                // one and sets the pad requirement to 1. For example, if only pad Two holds A,
                // Player[0] becomes GamerInfo(Two). Holding the button rebuilds Player[0] on every
                // frame this block runs.
                for (PlayerIndex k = PlayerIndex.One; k <= PlayerIndex.Four; k++)
                {
                    if ((GamePad.GetState(k).Buttons.Start == ButtonState.Pressed) ||
                        (GamePad.GetState(k).Buttons.A == ButtonState.Pressed))
                    {
                        GameMain.Instance.GameOption.Player[0] = new GamerInfo(k);
                        GameMain.Instance.SetNeedGamePad(1);
                        break;
                    }
                    if (GameMain.Instance.GameOption.isInvite)
                    {
                        // In invite mode, D-pad up or down or any vertical movement of the left
                        // stick also claims player one, as well as Start or A.
                        if ((GamePad.GetState(k).DPad.Up == ButtonState.Pressed) ||
                            (GamePad.GetState(k).DPad.Down == ButtonState.Pressed) ||
                            (GamePad.GetState(k).ThumbSticks.Left.Y != 0f))
                        {
                            GameMain.Instance.GameOption.Player[0] = new GamerInfo(k);
                            GameMain.Instance.SetNeedGamePad(1);
                            break;
                        }
                    }
                }
            }
            if (MainMenuScene.IsEnable)
            {
                GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
            }

            if (GameMain.Instance.GameOption.Player[0] != null)
            {
                // Both UI gamepad inputs follow player one's pad, so the menus respond to that
                // controller.
                uimanager.GamePad1.Index = GameMain.Instance.GameOption.Player[0].Index;
                uimanager.GamePad2.Index = GameMain.Instance.GameOption.Player[0].Index;
            }

            //==========
            if ((SinglePlay.IsPush) || (SinglePlayTrial.IsPush))
            {
                // Either menu's single-player button starts a one-player local game. Setting isEnd
                // begins the fade before leaving for PlayGame.
                SoundManager.SimplePlay(OctSE.start_push);
                GameMain.Instance.GameOption.playMode = GamePlayMode.Single;
                GameMain.Instance.GameOption.sessionMode = SessionMode.Local_1P;
                nextScene = Octagon.SceneID.PlayGame;
                isEnd = true;
            }
            else if (LocalMultiPlay.IsPush)
            {
                // Local multiplayer needs two pads and a sign-in check. The local lobby branch
                // then fills Player[1] when a second pad presses Start.
                GameMain.Instance.GameOption.needGamePad = 2;
                // v1.0.2
                GameMain.Instance.NeedSigneinCheck = true;
            }
            else if (LocalLobbyBack.IsPush)
            {
                // Leaving the local lobby returns to one pad, drops player two, and resets the
                // lobby widgets to their state from Initialize.
                GameMain.Instance.GameOption.needGamePad = 1;
                GameMain.Instance.GameOption.Player[1] = null;
                LLobbyP1Check.NodeData.Visible = false;
                LLobbyP2Check.NodeData.Visible = false;
                LLobbyP1Text.Text = "";
                LLobbyP2Text.Text = "";
                LLobbyRedy.Enable = false;
            }
            else if (LocalLobbyScene.IsEnable)
            {
                // v1.5.0 #55
                if (SignedInGamer.SignedInGamers.Count < 2)
                {
                    // With fewer than two signed-in gamers, the lobby switches back to the
                    // multiplayer menu. The rest of this branch still runs on this frame.
                    LocalLobbyScene.ChangeScene("MultiPlayer", NamedFramePresetType.TransBackTo);
                }
                // CheckGamePad returns -1 when the player cannot be used. Player one's name and
                // check appear only when its tag is neither null nor empty.
                int index1 = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
                if (index1 != -1)
                {
                    if (GameMain.Instance.GameOption.Player[0].TagName != null &&
                        GameMain.Instance.GameOption.Player[0].TagName != "")
                    {
                        LLobbyP1Text.Text = GetGamerTagString(GameMain.Instance.GameOption.Player[0].TagName);
                        LLobbyP1Check.NodeData.Visible = true;
                    }
                }
                // If player two's pad cannot be used, the player is dropped and Ready is disabled,
                // so the Start loop below can take a new second player.
                int index2 = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[1]);
                if (index2 != -1)
                {
                    if (GameMain.Instance.GameOption.Player[1].TagName != null &&
                        GameMain.Instance.GameOption.Player[1].TagName != "")
                    {
                        LLobbyP2Text.Text = GetGamerTagString(GameMain.Instance.GameOption.Player[1].TagName);
                        LLobbyP2Check.NodeData.Visible = true;
                    }
                }
                else
                {
                    GameMain.Instance.GameOption.Player[1] = null;
                    LLobbyP2Check.NodeData.Visible = false;
                    LLobbyRedy.Enable = false;
                }

                // Ready becomes enabled only when both checks are visible. The branch above is the
                // only place here that disables it again.
                if (LLobbyP1Check.NodeData.Visible && LLobbyP2Check.NodeData.Visible)
                {
                    LLobbyRedy.Enable = true;
                }
                // Pushing Ready starts a local two-player game. Tips are switched on only when the
                // current culture's language is Japanese.
                if (LLobbyRedy.IsPush)
                {
                    SoundManager.SimplePlay(OctSE.start_push);
                    GameMain.Instance.GameOption.playMode = GamePlayMode.Multi;
                    GameMain.Instance.GameOption.sessionMode = SessionMode.Local_2P;
                    nextScene = Octagon.SceneID.PlayGame;
                    if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ja")
                    {
                        GameMain.Instance.GameOption.viewTipes = true;
                    }
                    isEnd = true;
                }

                if (GameMain.Instance.GameOption.Player[1] == null)
                {
                    // The loop stops at the first pad holding Start. If that pad is player one's,
                    // nobody joins on this frame. For example, with player one on pad One and pads
                    // One and Three both holding Start, pad Three is not added until pad One lets
                    // go.
                    for (PlayerIndex k = PlayerIndex.One; k <= PlayerIndex.Four; k++)
                    {
                        if (GamePad.GetState(k).Buttons.Start == ButtonState.Pressed)
                        {
                            if (k == GameMain.Instance.GameOption.Player[0].Index)
                            {
                                break;
                            }
                            GameMain.Instance.GameOption.Player[1] = new GamerInfo(k);
                            break;
                        }
                    }
                }
            }
            // v1.5.4 #60
            else if (LeaderBoards.IsPush)
            {
                // Leaderboards leaves through the fade to the Score scene.
                nextScene = Octagon.SceneID.Score;
                isEnd = true;
            }
            else if (LobbyScene.Enable && LobbyCancel.IsPush || (SerchScene.Enable && SerchCancel.IsPush) || (InviteLobbyScene.Enable && ILobbyCancel.IsPush))
            {
                // Because && binds tighter than ||, each scene's Enable is paired with its own
                // cancel button. The field is copied before Join because the thread sets
                // NetworkThread to null itself. Joining blocks this frame until the thread
                // returns, including its two-second sleeps, and only then is the session
                // disconnected.
                isChancel = true;
                Thread thread = NetworkThread;
                if (thread != null)
                {
                    thread.Join();
                }
                GameMain.Instance.NetworkManager.Disconnect();
            }
            else if (UnlockFullGame.IsPush)
            {
                // v1.3.0 react Live unsigned-in option
                // v1.5.0
                int index1 = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
                // The short-circuit order matters here. The count and -1 checks run before
                // SignedInGamers[index1] is read. If no Live profile is signed in on player one's
                // pad, only a sign-in check is requested.
                if (SignedInGamer.SignedInGamers.Count == 0 ||
                    index1 == -1 || !SignedInGamer.SignedInGamers[index1].IsSignedInToLive)
                {
                    GameMain.Instance.NeedSigneinCheck = true;
                }
                else
                {
                    try
                    {
                        // A GamerPrivilegeException from the marketplace call is shown as an error
                        // message box whose callback only closes it.
                        Guide.ShowMarketplace(GameMain.Instance.GameOption.Player[0].Index);
                    }
                    catch (GamerPrivilegeException)
                    {
                        string title = GameMain.Instance.LocalizedText["error5"];
                        string discription = GameMain.Instance.LocalizedText["error1"];
                        string errormsg = GameMain.Instance.LocalizedText["error13"];
                        string[] choices = { title };
                        Guide.BeginShowMessageBox(GameMain.Instance.GameOption.Player[0].Index,
                            discription, errormsg, choices,
                            0, MessageBoxIcon.Error, CallbackErrorMessageBox2, null);
                    }
                }
            }
            // v1.2.0
            else if ((ReturnToArcade.IsPush) || (ReturnToArcadeTrial.IsPush))
            {
                // v1.3.0 #43
                if (Guide.IsTrialMode)
                {
                    // In trial mode, returning to the arcade goes through the GameOver scene. In
                    // the full game it exits the application after the fade.
                    nextScene = Octagon.SceneID.GameOver;
                }
                else
                {
                    GameExit = true;
                }
                isEnd = true;
            }
            else if (CreateLobby.IsPush || SerchLobby.IsPush || InviteFriend.IsPush)
            {
                // The Live menu buttons only request a sign-in check here. Creating or searching a
                // lobby starts from the scene callbacks set in Initialize.
                GameMain.Instance.NeedSigneinCheck = true;
            }
            else if (ILobbyInvite.IsPush && GameMain.Instance.NetworkManager.NetworkSession != null)
            {
                // After the invite guide is shown, the button is disabled and isInvite keeps the
                // friends check from re-enabling it.
                if (!Guide.IsVisible)
                {
                    Guide.ShowGameInvite(GameMain.Instance.GameOption.Player[0].Index, null);
                    ILobbyInvite.Enable = false;
                    isInvite = true;
                }
            }
            else if ((LobbyRedy.IsPush || ILobbyRedy.IsPush) && GameMain.Instance.NetworkManager.NetworkSession != null)
            {
                // Ready takes effect only while the session is in the Lobby state. It marks the
                // first local gamer ready, and the all-ready check below then starts the game.
                if (GameMain.Instance.NetworkManager.NetworkSession.SessionState == NetworkSessionState.Lobby)
                {
                    GameMain.Instance.NetworkManager.NetworkSession.LocalGamers[0].IsReady = true;
                }
            }

            if (InviteLobbyScene.IsEnable)
            {
                // The Invite button is worked out again each frame. It is enabled only when no
                // invite was sent yet and player one's pad maps to a gamer signed in to Live who
                // has at least one friend. Otherwise it stays disabled.
                if (!ILobbyInvite.IsPush)
                {
                    if (!isInvite)
                    {
                        ILobbyInvite.Enable = false;

                        int index = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
                        if (index != -1)
                        {
                            SignedInGamer gamer = SignedInGamer.SignedInGamers[index];
                            if (gamer != null)
                            {
                                if (gamer.IsSignedInToLive)
                                {
                                    FriendCollection friends = gamer.GetFriends();
                                    if (friends.Count > 0)
                                    {
                                        ILobbyInvite.Enable = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Leaving the invite lobby lets the Invite button be enabled again on the next visit.
            if (ILobbyBack.IsPush)
            {
                isInvite = false;
            }


            if (LobbyScene.IsEnable)
            {
                // A client whose session is gone, or has no remote gamers, and who is not
                // cancelling gets an error box. Setting sessionMode to Unknown makes this show
                // only once, and the box's callback returns to the Live menu.
                if (GameMain.Instance.GameOption.sessionMode == SessionMode.Client && !isChancel)
                {
                    if (GameMain.Instance.NetworkManager.NetworkSession == null || GameMain.Instance.NetworkManager.NetworkSession.RemoteGamers.Count == 0)
                    {
                        GameMain.Instance.GameOption.sessionMode = SessionMode.Unknown;

                        string okText = GameMain.Instance.LocalizedText["error5"];
                        string errorTitle = GameMain.Instance.LocalizedText["error1"];
                        string errormsg = GameMain.Instance.LocalizedText["error2"];
                        string[] choices = { okText };
                        Guide.BeginShowMessageBox(GameMain.Instance.GameOption.Player[0].Index,
                            errorTitle, errormsg, choices,
                            0, MessageBoxIcon.Error, CallbackErrorMessageBox, null);
                    }
                }
            }

            if (GameMain.Instance.NetworkManager.NetworkSession != null)
            {
                // Every lobby widget is cleared and then refilled from AllGamers. The host goes
                // into P1 and any other gamer into P2. If several non-hosts are present, the last
                // one listed is the one shown.
                NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;

                bool allReady = true;
                LobbyP1Check.NodeData.Visible = false;
                ILobbyP1Check.NodeData.Visible = false;
                LobbyP2Check.NodeData.Visible = false;
                ILobbyP2Check.NodeData.Visible = false;
                LobbyP1Voice.NodeData.Visible = false;
                ILobbyP1Voice.NodeData.Visible = false;
                LobbyP2Voice.NodeData.Visible = false;
                ILobbyP2Voice.NodeData.Visible = false;

                LobbyP1Text.Text = "";
                LobbyP2Text.Text = "";
                ILobbyP1Text.Text = "";
                ILobbyP2Text.Text = "";
                LobbyRedy.Enable = false;
                ILobbyRedy.Enable = false;

                foreach (NetworkGamer gamer in session.AllGamers)
                {
                    bool voice = gamer.HasVoice;
                    string name = gamer.Gamertag;

                    if (gamer.IsHost)
                    {
                        // A name is written only into a text node whose X position is not 0.
                        if (LobbyP1Text.Position.X != 0)
                        {
                            LobbyP1Text.Text = GetGamerTagString(name);
                        }
                        if (ILobbyP1Text.Position.X != 0)
                        {
                            ILobbyP1Text.Text = GetGamerTagString(name);
                        }

                        LobbyP1Voice.NodeData.Visible = voice;
                        ILobbyP1Voice.NodeData.Visible = voice;
                        LobbyP1Check.NodeData.Visible = gamer.IsReady;
                        ILobbyP1Check.NodeData.Visible = gamer.IsReady;
                    }
                    else
                    {
                        if (LobbyP2Text.Position.X != 0)
                        {
                            LobbyP2Text.Text = GetGamerTagString(name);
                        }
                        if (ILobbyP2Text.Position.X != 0)
                        {
                            ILobbyP2Text.Text = GetGamerTagString(name);
                        }

                        LobbyP2Voice.NodeData.Visible = voice;
                        ILobbyP2Voice.NodeData.Visible = voice;
                        LobbyP2Check.NodeData.Visible = gamer.IsReady;
                        ILobbyP2Check.NodeData.Visible = gamer.IsReady;
                    }

                    // This runs for each gamer. With exactly two gamers, Ready is enabled. With
                    // any other count, the host clears all ready flags while in the Lobby state,
                    // so nobody stays ready alone.
                    if (session.AllGamers.Count == 2)
                    {
                        LobbyRedy.Enable = true;
                        ILobbyRedy.Enable = true;
                    }
                    else
                    {
                        if (session.SessionState == NetworkSessionState.Lobby && session.IsHost)
                        {
                            session.ResetReady();
                        }
                    }
                    // allReady starts true and any gamer who is not ready clears it. With an empty
                    // AllGamers it would stay true, which the remote-gamer check below covers.
                    if (!gamer.IsReady)
                    {
                        allReady = false;
                    }

                    // 新しいプレイヤーがローカルにいる場合にそのプレイヤーに対して音声を有効にします。
                    if (gamer.IsLocal)
                    {
                        foreach (LocalNetworkGamer localPlayer in session.LocalGamers)
                        {
                            if (localPlayer != gamer)
                            {
                                // Each other local gamer's voice sending to this local gamer
                                // follows this gamer's HasVoice value.
                                localPlayer.EnableSendVoice(gamer, voice);
                            }
                        }
                    }
                }

                // Without a remote gamer the game never starts, even when every local gamer is
                // ready.
                if (GameMain.Instance.NetworkManager.NetworkSession.RemoteGamers.Count == 0)
                {
                    allReady = false;
                }
            
                // The isEnd guard makes StartGame and the start sound happen only once. Only the
                // host calls StartGame, but both host and client move on to PlayGame with tips
                // switched on.
                if (!isEnd)
                {
                    if (allReady)
                    {
                        if (session.IsHost)
                        {
                            session.StartGame();
                        }
                        SoundManager.SimplePlay(OctSE.start_push);
                        nextScene = Octagon.SceneID.PlayGame;
                        GameMain.Instance.GameOption.viewTipes = true;
                        isEnd = true;
                    }
                }

                // The session is pumped once per frame, after the widgets have read its state.
                GameMain.Instance.NetworkManager.NetworkSession.Update();
            }

            if (isEnd)
            {
                // For example, a 16 ms frame adds 16 / 3 ≈ 5.33, so alphaTimer reaches 255 after
                // about 48 frames. Milliseconds is only the millisecond part of the TimeSpan,
                // which matches the frame time while a frame lasts under one second.
                alphaTimer += gameTime.ElapsedGameTime.Milliseconds / 3f;

                if (alphaTimer >= 255)
                {
                    // The fade ends only once the main menu scene is no longer enabled. On exit
                    // the method returns at once. Otherwise the timer is clamped, all sound stops,
                    // and isExiting hands over to NextScene.
                    if (!MainMenuScene.IsEnable)
                    {
                        if (GameExit)
                        {
                            GameMain.Instance.Exit();
                            return;
                        }
                        alphaTimer = 255;
                        isExiting = true;
                        SoundManager.AllStop();
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // All drawing, background included, goes through the UI manager's tasks.
            uimanager.Draw(gameTime);
        }

        /// <summary>
        /// Runs on NetworkThread. It waits two seconds, then creates a session for the signed-in
        /// gamer on player one's pad. An error, or no usable pad, shows a box that returns to the
        /// Live menu. On success, an invite entry becomes Client and clears GameOption.isInvite,
        /// and anything else becomes Server. NetworkThread is cleared at the end in either case.
        /// </summary>
        private void CreateLobbyEvent()
        {
            Thread.Sleep(2000);
            int index = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
            if (index != -1)
            {
                SessionOption option = new SessionOption();
                option.isInvite = isInviteMode;
                GameMain.Instance.NetworkManager.CreateSystemLink(option, SignedInGamer.SignedInGamers[index]);
            }

            if (GameMain.Instance.NetworkManager.IsError || index == -1)
            {
                string okText = GameMain.Instance.LocalizedText["error5"];
                string errorTitle = GameMain.Instance.LocalizedText["error1"];
                string errormsg = GameMain.Instance.LocalizedText["error13"];
                string[] choices = { okText };
                Guide.BeginShowMessageBox(GameMain.Instance.GameOption.Player[0].Index,
                    errorTitle, errormsg, choices,
                    0, MessageBoxIcon.Error, CallbackErrorMessageBox, null);
            }
            else
            {
                GameMain.Instance.GameOption.playMode = GamePlayMode.MultiLive;
                if (GameMain.Instance.GameOption.isInvite)
                {
                    GameMain.Instance.GameOption.sessionMode = SessionMode.Client;
                    GameMain.Instance.GameOption.isInvite = false;
                }
                else
                {
                    GameMain.Instance.GameOption.sessionMode = SessionMode.Server;
                }
                LobbyP1Check.NodeData.Visible = false;
            }
            NetworkThread = null;
        }

        private void SerchLobbyEvent()
        {
            // Runs on NetworkThread. When no usable pad is found, no search is made and the
            // failure path below runs.
            int index = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
            if (index != -1)
            {
                GameMain.Instance.NetworkManager.FindSystemLink(new SessionOption(), SignedInGamer.SignedInGamers[index]);
            }

            // On a successful search the UI switches to the lobby as a Client, and the cancel flag
            // is cleared so a lost host is reported.
            if (!GameMain.Instance.NetworkManager.IsError && index != -1)
            {
                SerchScene.ChangeScene("Lobby");
                GameMain.Instance.GameOption.playMode = GamePlayMode.MultiLive;
                GameMain.Instance.GameOption.sessionMode = SessionMode.Client;
                ILobbyRedy.NodeData.Visible = true;
                isChancel = false;
            }
            else
            {
                // A tag error shows a message box that returns to the Live menu. Any other failure
                // clears NetworkThread at once and shows the search error dialog.
                if (GameMain.Instance.NetworkManager.IsTagError)
                {
                    string okText = GameMain.Instance.LocalizedText["error5"];
                    string errorTitle = GameMain.Instance.LocalizedText["error1"];
                    string errormsg = GameMain.Instance.LocalizedText["error13"];
                    string[] choices = { okText };
                    Guide.BeginShowMessageBox(GameMain.Instance.GameOption.Player[0].Index,
                        errorTitle, errormsg, choices,
                        0, MessageBoxIcon.Error, CallbackSerchErrorMessageBox, null);
                }
                else
                {
                    NetworkThread = null;
                    SerchScene.ChangeScene("SerchErrorDialog");
                }
            }
            // After the two-second sleep the field is cleared again, which covers the success and
            // tag-error paths.
            Thread.Sleep(2000);
            NetworkThread = null;
        }

        /// <summary>
        /// Cuts a gamertag down to its first 15 characters. A 20-character tag returns characters 0
        /// to 14, and a 15-character tag comes back whole. A null tag throws on Length, and the
        /// local lobby callers test for null and empty first.
        /// </summary>
        private string GetGamerTagString(string tagname)
        {
            if (tagname.Length >= 15)
            {
                return tagname.Substring(0, 15);
            }
            else
            {
                return tagname;
            }
        }

        #region ErrorMessageBox
        /// <summary>
        /// Closes the box, then returns to the Live selection scene from whichever lobby is
        /// enabled, the invite lobby first.
        /// </summary>
        void CallbackErrorMessageBox(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
            if (InviteLobbyScene.IsEnable)
            {
                InviteLobbyScene.ChangeScene("XboxLiveGame");
            }
            else
            {
                LobbyScene.ChangeScene("XboxLiveGame");
            }
        }
        /// <summary>
        /// Only closes the box, leaving the main menu where it was.
        /// </summary>
        void CallbackErrorMessageBox2(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
        }
        /// <summary>
        /// Closes the box and returns from the search dialog to the Live selection scene.
        /// </summary>
        void CallbackSerchErrorMessageBox(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
            SerchScene.ChangeScene("XboxLiveGame");
        }
        #endregion
    }
}
