/*
 * Turns gamepad input into push, hold and release events for a focusable UI button. When the
 * button's animation finishes after a push, it asks the owning scene to switch to the node's next
 * scene. The constructor subscribes ButtonEvent to the base Event, so one handler both reads input
 * on OnInput and reacts to the OnPush, OnPress and OnRelease messages it sends to itself through
 * Root.SendMessage. buttonstate remembers whether the previous input already counted, which is how
 * a first press is told apart from a held one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



namespace OctagonLibrary.UI
{
    public class UIButtonNodeAdapter : UISkinNodeAdapter
    {
        /// <summary>
        /// Tracks the previous input: Released means not held, Pushed marks the first input that
        /// counted, and Pressed marks any later held input.
        /// </summary>
        enum UIButtonState
        {
            Pushed = 0,
            Pressed,
            Released
        }

        /// <summary>
        /// True only when the most recent OnInput matched the node's PressType; it is cleared again
        /// on the next input.
        /// </summary>
        public bool IsPush { get; private set; }


        /// <summary>
        /// ボタンの状態を管理するための定数
        /// </summary>
        private UIButtonState buttonstate = UIButtonState.Released;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="node">ノード</param>
        public UIButtonNodeAdapter(NodeData node)
            : base(node)
        {
            // Subscribed once per instance, and the messages this class sends to itself come back
            // through this handler.
            IsPush = false;

            //コールバックの指定
            Event += ButtonEvent;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Reset()
        {
            // Returns to the not-held state, so the next matching input produces OnPush rather
            // than OnPress.
            buttonstate = UIButtonState.Released;
            IsPush = false;

            base.Reset();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="gametime">ゲーム時間</param>
        public override void Update(GameTime gametime)
        {
            base.Update(gametime);
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="gametime">ゲーム時間</param>
        /// <param name="sprite">スプライト描画</param>
        public override void Draw(GameTime gametime, SpriteBatch sprite)
        {
            base.Draw(gametime, sprite);
        }


        /// <summary>
        /// イベント処理
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="target">ターゲット</param>
        /// <param name="arg">引数</param>
        public void ButtonEvent(Object sender, UINodeAdapter target, ref UIEventArg arg)
        {
            /// キャストして取得
            ButtonNode node = (ButtonNode)NodeData;

            switch (arg.Type)
            {
                case UIEventType.OnInput:

                    // Input is handled only while this button holds the root's focus, or when the
                    // node accepts input without focus.
                    if (Root.Focus == this || NodeData.UnfocusedInput)
                    {
                        //無効状態ならばフォーカスを移す
                        if (!Enable) { Root.ChangeFocus(NodeData.NaviDown, UINaviType.Down); SetNamedFrame("Disable"); IsPush = false; break; }


                        // Cleared first so that IsPush reflects only this input; the switch below
                        // sets it back to true on a match.
                        IsPush = false;

                        #region ボタンのプッシュ状態を判断する。

                        // Face and shoulder buttons read the raw pad state, and triggers count at
                        // any value above zero. Directions accept the D-pad or the left stick, and
                        // the two combined types use IsPress on either of two buttons. A PressType
                        // without a case leaves IsPush false.
                        switch (node.PressType)
                        {
                            case PadPressType.A:
                                {
                                    if (arg.padstate.State.Buttons.A == ButtonState.Pressed) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.Y:
                                {
                                    if (arg.padstate.State.Buttons.Y == ButtonState.Pressed) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.B:
                                {
                                    if (arg.padstate.State.Buttons.B == ButtonState.Pressed) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.X:
                                {
                                    if (arg.padstate.State.Buttons.X == ButtonState.Pressed) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.RShoulder:
                                {
                                    if (arg.padstate.State.Buttons.RightShoulder == ButtonState.Pressed) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.LShoulder:
                                {
                                    if (arg.padstate.State.Buttons.LeftShoulder == ButtonState.Pressed) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.RTrigger:
                                {
                                    // Any non-zero pull counts, so even a slight touch of the
                                    // trigger registers.
                                    if (arg.padstate.State.Triggers.Right > 0.0f) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.LTrigger:
                                {
                                    if (arg.padstate.State.Triggers.Left > 0.0f) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.UP:
                                {
                                    if (arg.padstate.IsPress(Buttons.DPadUp) || arg.padstate.IsLeftStickUp()) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.DOWN:
                                {
                                    if (arg.padstate.IsPress(Buttons.DPadDown) || arg.padstate.IsLeftStickDown()) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.RIGHT:
                                {
                                    if (arg.padstate.IsPress(Buttons.DPadRight) || arg.padstate.IsLeftStickRight()) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.LEFT:
                                {
                                    if (arg.padstate.IsPress(Buttons.DPadLeft) || arg.padstate.IsLeftStickLeft()) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.AorStart:
                                {
                                    if (arg.padstate.IsPress(Buttons.Start) || arg.padstate.IsPress(Buttons.A)) { IsPush = true; }

                                    break;
                                }
                            case PadPressType.BorBack:
                                {
                                    if (arg.padstate.IsPress(Buttons.Back) || arg.padstate.IsPress(Buttons.B)) { IsPush = true; }

                                    break;
                                }
                        }

                        #endregion



                        // A fresh argument object is made for each message, so nothing from the
                        // incoming input argument is passed along.
                        UIEventArg sendarg = new UIEventArg();

                        //イベントの送信
                        if (IsPush)
                        {
                            // The first matching input after a release sends OnPush and later ones
                            // send OnPress; e.g. holding A over three inputs gives OnPush,
                            // OnPress, OnPress.
                            if (buttonstate == UIButtonState.Released)
                            {
                                sendarg.Type = UIEventType.OnPush;
                                Root.SendMessage(this, this, ref sendarg);
                                buttonstate = UIButtonState.Pushed;

                            }
                            else
                            {
                                sendarg.Type = UIEventType.OnPress;
                                Root.SendMessage(this, this, ref sendarg);
                                // Stays Pressed for as long as the input keeps matching.
                                buttonstate = UIButtonState.Pressed;
                            }
                        }
                        else
                        {
                            // プレイ中じゃ無かったら
                            if(!IsPlay)
                            {
                            
                                //リリースメッセージいらないか
                                if (buttonstate != UIButtonState.Released)
                                {
                                    // OnRelease goes out only when the previous input counted as
                                    // pushed or held, and only once no animation is playing; while
                                    // one plays, buttonstate is left as it is so OnAnimetionStop
                                    // can still see the push.
                                    sendarg.Type = UIEventType.OnRelease;
                                    Root.SendMessage(this, this, ref sendarg);


                                }

                                //ボタン状態の更新
                                buttonstate = UIButtonState.Released;
                            }


                        }


                    }

                    break;
                case UIEventType.OnPush:
                    {

                        IsPlay = false;

                        // These strings are the named-frame keys this button switches between:
                        // Push, Press, Focus, Normal and Disable.
                        SetNamedFrame("Push");



                        State = UIStateType.Push;


                    }
                    break;
                case UIEventType.OnPress:
                    {
                        // While an animation is playing, OnPress changes nothing, so a held button
                        // does not replace the running animation with the Press frame.
                        if (IsPlay) { break; }

                        SetNamedFrame("Press");



                        State = UIStateType.Press;

                    }
                    break;
                case UIEventType.OnRelease:
                    {

                        // Because of the &&, SetNamedFrame("Focus") runs only for the focused
                        // button; if it returns false, the Normal frame and state are used
                        // instead.
                        if (Root.Focus == this && SetNamedFrame("Focus"))
                        {
                            
                            State = UIStateType.Focus;
                        }
                        else
                        {
                            SetNamedFrame("Normal");

                            State = UIStateType.Normal;
                        }
                    }
                    break;
                // The scene change happens here, after the animation ends rather than at the
                // moment of the press, and only if the button was pushed or held.
                case UIEventType.OnAnimetionStop:

                    /// アニメーションの完了
                    if (buttonstate == UIButtonState.Pushed || buttonstate == UIButtonState.Pressed)
                    {
                        //遷移とかするやつならば
                        if (node.ButtonType == ButtonNodeType.Navigation)
                        {
                            /// シーンの場合は、シーン遷移
                            if (Root.GetType() == typeof(UISceneAdapter))
                            {
                                // Root's exact type must be UISceneAdapter, since comparing
                                // GetType excludes subclasses; for any other root, buttonstate
                                // stays as it was.
                                UISceneAdapter scene = (UISceneAdapter)Root;

                                // Skipped when a change is already in progress, so repeated stops
                                // do not start a second transition.
                                if (!scene.isChangeScene)
                                {
                                    scene.ChangeScene(node.NextScene, NamedFramePresetType.TransTo);
                                }

                                // Returning to Normal and Released ensures a later animation stop
                                // does not fire the transition again.
                                SetNamedFrame("Normal");
                                State = UIStateType.Normal;

                                //ボタン状態の更新
                                buttonstate = UIButtonState.Released;
                            }
                        }
                        else if (node.ButtonType == ButtonNodeType.Back)
                        {
                            /// シーンの場合は、シーン遷移
                            if (Root.GetType() == typeof(UISceneAdapter))
                            {
                                // Back buttons run the same transition as Navigation, also to
                                // node.NextScene with TransTo.
                                UISceneAdapter scene = (UISceneAdapter)Root;

                                if (!scene.isChangeScene)
                                {
                                    scene.ChangeScene(node.NextScene, NamedFramePresetType.TransTo);
                                }

                                SetNamedFrame("Normal");
                                State = UIStateType.Normal;

                                //ボタン状態の更新
                                buttonstate = UIButtonState.Released;
                            }
                        }

                    }

                    break;
            }
        }

    }
}
