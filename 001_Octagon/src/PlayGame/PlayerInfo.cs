/*
 * Holds one player's in-game state (character object, score, bomb gauge and three combo gauges)
 * and pushes it to that player's UI and, in a network session, to the other machine. The
 * constructor fixes whether the slot is active, and only Player Two in single play is inactive.
 * CreatePlayer either builds a local pad-controlled character or adopts a remote one. CreateUI
 * wires the adapters that Update writes every frame, so it must run before Update for an active
 * player. SetChainCombo claims a free combo gauge for a shot, Update releases it and sends its
 * state, and SyncChainCombo applies that state on the receiving side.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

using OctagonLibrary;
using OctagonLibrary.Character;
using OctagonLibrary.UI;

namespace Octagon.PlayGame
{
    /// <summary>
    /// プレイヤー情報マネージャー
    /// </summary>
    public class PlayerInfo
    {
        /// <summary>
        /// Set when the gauge reaches 100 and cleared only when it falls to exactly 0, so after a
        /// full gauge the core keeps its Lv5 frame until the gauge is emptied.
        /// </summary>
        public bool IsBomMax;

        /// <summary>
        /// Starts as Player[0]'s pad; for Player Two in Multi mode it is switched to Player[1]'s
        /// pad, and Update rechecks this every frame.
        /// </summary>
        private PlayerIndex padindex;       // 操作しているパッド番号

        private UIManager uimanager;        // UIマネージャー
        public UISceneAdapter UIAdapter;    // UIアダプター

        /// <summary>
        /// プレイヤー番号
        /// </summary>
        public PlayerIndex Index
        {
            get { return pindex; }
        }
        /// <summary>
        /// 動作中
        /// </summary>
        public bool IsActive
        {
            // An active slot still reports false while it has no character object or its object
            // has stopped.
            get 
            {
                if (pobject == null || !pobject.IsActive)
                {
                    return false;
                }
                return isactive; 
            }
        }
        private PlayerIndex pindex;
        /// <summary>
        /// Fixed in the constructor and gates CreatePlayer, CreateUI and Update.
        /// </summary>
        private bool isactive;

        /// <summary>
        /// プレイヤーオブジェクト
        /// </summary>
        public CharacterObject PlayerObject
        {
            get { return pobject; }
        }
        private CharacterObject pobject = null;

        /// <summary>
        /// ボムゲージレベル
        /// </summary>
        public float Bomb
        {
            get { return bomblv; }
            set { bomblv = value; }
        }
        /// <summary>
        /// The setter does not clamp, so values outside 0 to 100 can exist until the next Update
        /// clamps them.
        /// </summary>
        private float bomblv = 0.0f;
        /// <summary>
        /// Displayed gauge value, moved toward bomblv by at most 1 per Update; a jump from 0 to 35
        /// takes 35 updates to show fully.
        /// </summary>
        private float bombdraw;

        #region スコア情報

        /// <summary>
        /// プレイヤーのスコア
        /// </summary>
        public int Score
        {
            get{ return score; }
            set { score = value; }
        }
        /// <summary>
        /// Clamped to 0 to 999999 only in Update, not in the setter.
        /// </summary>
        private int score = 0;

        #endregion

        #region 入力・コンボ情報

        /// <summary>
        /// 入力を受け付けるか？
        /// </summary>
        public bool IsInput
        {
            get { return isinput; }
            set { isinput = value; }
        }
        private bool isinput = true;

        /// <summary>
        /// コンボゲージ
        /// </summary>
        public ComboGauge[] ComboGauge
        {
            get { return combo; }
        }
        /// <summary>
        /// Three slots; CreateUI fills them and stacks them 100 px apart.
        /// </summary>
        private ComboGauge[] combo = new ComboGauge[3];

        #endregion

        /// <summary>
        /// リモート処理
        /// </summary>
        public bool IsRemoto
        {
            get { return isremoto; }
        }
        /// <summary>
        /// True when CreatePlayer adopted an object passed in; such gauges are not released by
        /// Update and wait for SyncChainCombo.
        /// </summary>
        private bool isremoto = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index">プレイヤー番号</param>
        public PlayerInfo(PlayerIndex index)
        {
            pindex = index;

            //  シングルプレイ時、プレイヤー2は死んでる
            if (pindex == PlayerIndex.Two)
            {
                // Read once here, so a later change of play mode does not reactivate Player Two.
                if (GameMain.Instance.GameOption.playMode == GamePlayMode.Single)
                {
                    isactive = false;
                    return;
                }
            }

            isactive = true;
        }

        /// <summary>
        /// プレイヤーオブジェクトを生成
        /// </summary>
        public void CreatePlayer(CharacterObject playerobject)
        {
            if (isactive)
            {
                // プレイヤー情報を作成
                if (playerobject != null)
                {
                    // An object passed in is used as is and marked remote; no pad controller is
                    // attached.
                    pobject = playerobject;
                    isremoto = true;
                }
                else
                {
                    CharacterState ustate = new CharacterState();
                    ustate.type = CharacterType.Player;
                    // Player One always uses this pad; Player Two also keeps it unless the Multi
                    // check below finds a second player.
                    padindex = GameMain.Instance.GameOption.Player[0].Index;

                    if (pindex == PlayerIndex.One)
                    {
                        ustate.detailes = CharacterDetailesType.Player1;
                        // In single play the one player stands at the centre; otherwise Player One
                        // is at x = -10 and Player Two at x = +10.
                        if(GameMain.Instance.GameOption.playMode != GamePlayMode.Single)
                            ustate.Position = new Vector3(-10.0f, 10.0f, 0.0f);
                        else
                            ustate.Position = new Vector3(0.0f, 10.0f, 0.0f);
                    }
                    else if (pindex == PlayerIndex.Two)
                    {
                        ustate.detailes = CharacterDetailesType.Player2;
                        if (GameMain.Instance.GameOption.playMode == GamePlayMode.Multi)
                        {
                            if (GameMain.Instance.GameOption.Player[1] != null)
                            {
                                padindex = GameMain.Instance.GameOption.Player[1].Index;
                            }
                        }
                        ustate.Position = new Vector3(10.0f, 10.0f, -0.0f);
                    }

                    ustate.Scale = 1.0f;
                    // The object comes from the character manager before the pad controller is
                    // attached to it.
                    pobject = GameTask.Instance.CharaManager.Generate(ref ustate);
                    pobject.Controler = new PadControler(padindex, GameTask.Instance.CharaManager);
                }

                // The exact type is compared, and the back-link lets the pad controller reach this
                // player's info; adopted objects get it too if they carry a PadControler.
                if (pobject.Controler != null && pobject.Controler.GetType() == typeof(PadControler))
                {
                    PadControler pctrl = (PadControler)pobject.Controler;
                    pctrl.PlayerInfo = this;
                }
            }
        }

        /// <summary>
        /// プレイヤーUIを作成
        /// </summary>
        /// <param name="uidata">UIデータ</param>
        /// <param name="manager">UIマネージャー</param>
        public void CreateUI(UIData uidata, UIManager manager)
        {
            // Stored even for an inactive slot, because SetChainCombo adds gauge UI through it.
            uimanager = manager;

            if (isactive)
            {
                float comboX = 0.0f;
                string comboScene = "ChainCombo";

                // プレイヤー情報を作成
                if (pindex == PlayerIndex.One)
                {
                    // Player One uses the left combo scene at x = 0, Player Two the right one at x
                    // = 800.
                    comboX = 0.0f;
                    comboScene = "ChainComboL";
                    UIAdapter = new UISceneAdapter(uidata.Scenes["Player1"]);
                    UIAdapter.usePadIndex1 = true;
                    UIAdapter.usePadIndex2 = false;
                }
                else if (pindex == PlayerIndex.Two)
                {
                    comboX = 800.0f;
                    comboScene = "ChainCombo";
                    UIAdapter = new UISceneAdapter(uidata.Scenes["Player2"]);
                    UIAdapter.usePadIndex2 = true;
                    UIAdapter.usePadIndex1 = false;
                }

                ScoreAdapter = UIAdapter.Adapters["Score"];
                BombAdapter = UIAdapter.Adapters["BombGauge"];
                BombCore = UIAdapter.Adapters["BombCore"];
                // Frames for each core level are looked up once here so Update only switches
                // between them.
                BombCoreFrameLv0 = BombCore.GetNamedFrame("Lv0");
                BombCoreFrameLv1 = BombCore.GetNamedFrame("Lv1");
                BombCoreFrameLv2 = BombCore.GetNamedFrame("Lv2");
                BombCoreFrameLv3 = BombCore.GetNamedFrame("Lv3");
                BombCoreFrameLv4 = BombCore.GetNamedFrame("Lv4");
                BombCoreFrameLv5 = BombCore.GetNamedFrame("Lv5");

                UIAdapter.PadIndex = padindex;

                // Only the player panel is registered now; combo gauge UIs are added later when a
                // gauge is claimed.
                manager.AddTask(UIAdapter);

                // コンボゲージを作成
                Vector2 comboPosition = new Vector2(comboX, 200.0f);
                for (int i = 0; i < combo.Length; i++)
                {
                    combo[i] = new ComboGauge();
                    // Each gauge starts unclaimed with no shot controller.
                    combo[i].isBlank = true;
                    combo[i].controler = null;
                    combo[i].ComboUI = new UISceneAdapter(uidata.Scenes[comboScene]);
                    combo[i].ComboUI.Position = comboPosition;
                    combo[i].Value = combo[i].ComboUI.Adapters["ChainScore"];
                    combo[i].ReturnFrame = combo[i].ComboUI.GetNamedFrame("Return");

                    // The three gauges end up at y = 200, 300 and 400.
                    comboPosition.Y += 100.0f;
                }
            }
        }
        /// <summary>
        /// プレイヤー状態を更新
        /// </summary>
        public void Update(GameTime gametime)
        {
            if (isactive == false)
                return;

            if (pobject != null)
            {
                if (!pobject.IsActive)
                {
                    // The stopped object is dropped so the checks below treat the player as gone.
                    pobject = null;
                }
            }
            if (pobject == null)
            {
                // With no live object, vibration is cut on every connected pad each frame.
                if (GameMain.Instance.CheckGamePad(0))
                {
                    GamePad.SetVibration(GameMain.Instance.GameOption.Player[0].Index, 0.0f, 0.0f);
                }
                if (GameMain.Instance.CheckGamePad(1))
                {
                    GamePad.SetVibration(GameMain.Instance.GameOption.Player[1].Index, 0.0f, 0.0f);
                } 
            }

            if (pindex == PlayerIndex.Two)
            {
                if (GameMain.Instance.GameOption.playMode == GamePlayMode.Multi)
                {
                    if (GameMain.Instance.GameOption.Player[1] != null)
                    {
                        // The pad is refreshed every frame and pushed into the controller, which
                        // is cast to PadControler.
                        padindex = GameMain.Instance.GameOption.Player[1].Index;
                        if (pobject != null)
                        {
                            ((PadControler)pobject.Controler).PadIndex = padindex;
                        }
                    }
                }
            }

            // スコアリミットチェック
            if(this.Score < 0)
            {
                // Score is kept within the six-digit range, 0 to 999999.
                this.Score = 0;
            }
            else if(this.Score > 999999)
            {
                this.Score = 999999;
            }

            // ボムゲージリミットチェック
            if (bomblv < 0.0f)
            {
                bomblv = 0.0f;
            }
            else if (bomblv > 100.0f)
            {
                bomblv = 100.0f;
            }

            // Step the displayed value one unit toward the real level, without overshooting it.
            if (bombdraw < bomblv)
            {
                bombdraw++;
                if (bombdraw > bomblv)
                    bombdraw = bomblv;
            }
            else if (bombdraw > bomblv)
            {
                bombdraw--;
                if (bombdraw < bomblv)
                    bombdraw = bomblv;
            }

            ScoreAdapter.Value = this.Score;
            BombAdapter.Value = bombdraw;

            // Thresholds in steps of 20: a level of 65 without IsBomMax shows Lv3, while 65 after
            // a full gauge matches no branch and keeps Lv5; a level of 10 also matches none and
            // keeps the previous frame.
            if (bomblv >= 100.0f)
            {
                BombCore.SetNamedFrame(BombCoreFrameLv5);
                IsBomMax = true;
            }
            else if (bomblv >= 80.0f && !IsBomMax)
            {
                BombCore.SetNamedFrame(BombCoreFrameLv4);
            }
            else if (bomblv >= 60.0f && !IsBomMax)
            {
                BombCore.SetNamedFrame(BombCoreFrameLv3);
            }
            else if (bomblv >= 40.0f && !IsBomMax)
            {
                BombCore.SetNamedFrame(BombCoreFrameLv2);
            }
            else if (bomblv >= 20.0f && !IsBomMax)
            {
                BombCore.SetNamedFrame(BombCoreFrameLv1);
            }
            else if (bomblv == 0.0f && IsBomMax)
            {
                BombCore.SetNamedFrame(BombCoreFrameLv0);
                IsBomMax = false;
            }

            //　コンボゲージ状態を更新
            for (int i = 0; i < combo.Length; i++)
            {
                //　使われているゲージなら
                if (combo[i].ComboUI.IsEnable && !combo[i].isBlank)
                {
                    // A claimed gauge whose shot controller has been cleared is released locally,
                    // plays its return frame and is reported as not in use.
                    bool inUse = true;

                    // コントロールがなくて、ローカルの場合
                    if (isremoto == false && combo[i].controler == null)
                    {
                        // 使用中を解除して戻すフレームを発動
                        combo[i].isBlank = true;
                        combo[i].ComboUI.SetNamedFrame(combo[i].ReturnFrame);
                        inUse = false;
                    }

                    NetworkSession ns = GameMain.Instance.NetworkManager.NetworkSession;
                    PacketWriter packetWriter = GameTask.Instance.PacketWriter;

                    // Offline there is no session and nothing is sent. Only the side that owns the
                    // player writes (host for One, client for Two): type byte, slot index, combo
                    // value as a byte, and the in-use flag. The packet repeats each frame while
                    // the gauge is in use, and one last time with false on the frame it is
                    // released.
                    if (ns != null)
                    {
                        //  ホストが処理するプレイヤー
                        if ((ns.IsHost && Index == PlayerIndex.One)
                        //  クライアントが処理するプレイヤー
                            || (!ns.IsHost && Index == PlayerIndex.Two))
                        {
                            //　状態をリモートに送る
                            packetWriter.Write((byte)GamePacketType.SyncCombo);
                            packetWriter.Write((byte)i);
                            packetWriter.Write((byte)combo[i].Value.Value);
                            packetWriter.Write(inUse);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The UI adapters read by Update are set only in CreateUI.
        /// </summary>
        public UINodeAdapter ScoreAdapter;
        public UINodeAdapter BombAdapter;

        public UINodeAdapter BombCore;
        public NamedFrameData BombCoreFrameLv0;
        public NamedFrameData BombCoreFrameLv1;
        public NamedFrameData BombCoreFrameLv2;
        public NamedFrameData BombCoreFrameLv3;
        public NamedFrameData BombCoreFrameLv4;
        public NamedFrameData BombCoreFrameLv5;

        /// <summary>
        /// ColorComboエフェクトの表示
        /// </summary>
        /// <param name="controler">コンボを発生させた弾の制御</param>
        public ComboGauge SetChainCombo(ShotControler controler)
        {
            // Claims the first slot whose UI is not enabled, resets its value and shows it; with
            // all three in use it returns null and the caller gets no gauge.
            for (int i = 0; i < combo.Length; i++)
            {
                //　未使用なら
                if (!combo[i].ComboUI.IsEnable)
                {
                    //  情報更新
                    combo[i].isBlank = false;
                    combo[i].controler = controler;
                    combo[i].Value.Value = 0.0f;

                    //　UI追加
                    uimanager.AddTask(combo[i].ComboUI);

                    return combo[i];
                }
            }

            return null;
        }
        /// <summary>
        /// COLOR COMBO期間同期
        /// </summary>
        public void SyncChainCombo(byte index, byte value, bool inUse)
        {
            //　リモートからの使用許可
            if (inUse)
            {
                // The index comes straight from the packet. A hidden slot is claimed and shown
                // first, and its value is then overwritten with the received byte.
                if(!combo[index].ComboUI.IsEnable)
                {
                    // 使用を許可
                    combo[index].isBlank = false;
                    combo[index].Value.Value = 0.0f;

                    //　UI表示
                    uimanager.AddTask(combo[index].ComboUI);
                }

                // コンボ値設定
                combo[index].Value.Value = value;
            }
            //　リモートからの使用取り消し要求
            else
            {
                // A release only acts on a visible slot: it marks it blank and plays the return
                // frame, leaving controler unchanged.
                if(combo[index].ComboUI.IsEnable)
                {
                    combo[index].isBlank = true;
                    combo[index].ComboUI.SetNamedFrame(combo[index].ReturnFrame);
                }
            }
        }
    }
}
