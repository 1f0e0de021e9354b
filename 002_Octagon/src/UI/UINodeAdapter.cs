/*
 * Holds the runtime state of one UI node built from its serialized NodeData and turns it into
 * draw-ready values each frame. Update copies the base transform from the data. A named timeline
 * then overrides it from the root scene's timer, and the result is combined with the parent's
 * already computed values. Named frames mark points on the Timer clock and carry Play, Stop and
 * Jump commands that move the timer and raise animation events. Events travel through
 * Root.SendMessage back into the Event delegate, where BaseEvent handles pad navigation and enable
 * changes, so Root must be set before Enable changes or input arrives.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace OctagonLibrary.UI
{
    /// <summary>
    /// シーンをUINodeDataから変換して、
    /// 各Nodeの処理などを記述したクラス
    /// </summary>
    public class UINodeAdapter : IDisposable
    {
        // シリアライズ用クラスNodeのデータの参照
        private NodeData nodedata;
        public NodeData NodeData
        {
            get { return nodedata; }
        }

        // SceneAdapterの参照
        private UINodeAdapter root;
        /// <summary>
        /// Every node a scene creates points here at that scene, and a scene points at itself.
        /// Enable, BaseEvent, the timeline and the named frame commands all call through it, so it
        /// must be set before any of them run.
        /// </summary>
        public UINodeAdapter Root
        {
            get { return root; }
            set { root = value; }
        }

        // 親
        private UINodeAdapter parent;
        /// <summary>
        /// Update adds the parent's position and origin, multiplies by its scale and colour, and
        /// appends its text; null means the node's own values are used as they are.
        /// </summary>
        public UINodeAdapter Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        // アニメーション用フレームリスト
        protected List<NamedFrameData> framelist;
        public List<NamedFrameData> NamedFrames
        {
            get { return framelist; }
        }

        // 現在のフレーム
        private NamedFrameData activenamedframe;
        /// <summary>
        /// Set by SetNamedFrame and UpdateNamedFrame. Reset clears it so that setting the same
        /// frame again counts as a change.
        /// </summary>
        public NamedFrameData ActiveNamedFrame {
            get { return activenamedframe; }
        }

        // 位置
        private Vector2 position = Vector2.Zero;
        public Vector2 Position {
            get { return position; }
            set { position = value; }
        }

        // 回転角
        private float angle = 0;
        public float Angle {
            get { return angle; }
            set { angle = value; }
        }

        // 拡大率
        private Vector2 scale = new Vector2(1, 1);
        public Vector2 Scale {
            get { return scale; }
            set { scale = value; }
        }

        // 回転の支点
        private Vector2 origin = Vector2.Zero;
        public Vector2 Origin {
            get { return origin; }
            set { origin = value; }
        }

        // 描画先の矩形
        private Rectangle rectangle;
        public Rectangle DrawRect {
            get { return rectangle; }
            set { rectangle = value; }
        }

        // 優先度
        private float priority;
        public float Priority {
            get { return priority; }
            set { priority = value; }
        }

        // 可視/不可視
        private bool visible = true;
        public bool Visible {
            get { return visible; }
            set { visible = value; }
        }
        
        // アクティブ
        private bool enable = true;
        /// <summary>
        /// The event is sent before the field changes, so a handler reading Enable still sees the
        /// old value; assigning the current value sends nothing. BaseEvent then shows the Disable
        /// frame, or the Focus or Normal frame.
        /// </summary>
        public bool Enable {
            get { return enable; }
            set {
                if (enable != value)
                {
                    if (value == false)
                    {
                        UIEventArg arg = new UIEventArg();
                        arg.Type = UIEventType.OnDisable;
                        Root.SendMessage(this, this, ref arg);
                    }
                    else
                    {
                        UIEventArg arg = new UIEventArg();
                        arg.Type = UIEventType.OnEnable;
                        Root.SendMessage(this, this, ref arg);
                    }
                }
                enable = value;
            }
        }

        // 頂点カラー
        private Color color = new Color(255,255,255,255);
        public Color Color {
            get { return color; }
            set { color = value; }
        }

        // 値
        private float nodevalue;
        public float Value
        {
            get { return nodevalue; }
            set { nodevalue = value; }
        }

        // テキスト
        private string text="";
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        // 再生フラグ
        private bool isplay = true;
        public bool IsPlay {
            get { return isplay; }
            set { isplay = value; }
        }

        // Scene、Nodeステートタイプ
        private UIStateType state;
        public UIStateType State
        {
            get { return state; }
            set { state = value; }
        }

        // フォーカスが当たっているNode
        protected UINodeAdapter focus;
        /// <summary>
        /// Meaningful on the root: nodes compare themselves with Root.Focus, and the scene's
        /// ChangeFocus writes this field.
        /// </summary>
        public UINodeAdapter Focus
        {
            get { return focus; }
        }

        // Aminetionデータ
        private TimeLineData timeline;
        public TimeLineData TimeLine
        {
            get { return timeline; }
        }

        // 経過時間
        private int timer;
        /// <summary>
        /// Compared with NamedFrameData.Frame; SetNamedFrame and the Stop and Jump commands move it
        /// to a frame's position.
        /// </summary>
        public int Timer
        {
            get { return timer; }
            set { timer = value; }
        }

        // 一時的な経過時間
        private int oldtimer;
        /// <summary>
        /// Timer as it was before the latest advance; UpdateNamedFrame fires every named frame
        /// lying from OldTimer through Timer, both ends included.
        /// </summary>
        public int OldTimer
        {
            get { return oldtimer; }
            set { oldtimer = value; }
        }

        // 更新後のプロパティ
        protected Color DrawColor = new Color(255,255,255,255);

        //====================================================
        // コンストラクタ
        //====================================================
        
        public UINodeAdapter(NodeData node)
        {
            // 初期化
            this.activenamedframe = null;
            
            // シリアライズ用参照を取得
            this.nodedata = node;
            // nodevalue starts at zero, so this leaves Value equal to the data's value.
            this.Value += this.nodedata.Value;

            //====================================================
            // UINodeの登録
            this.Event += new UIEventHandler(BaseEvent);
            //====================================================.

            // TimeLine;
            if (nodedata.TimeLine != null)
            {
                // The timeline is looked up by name in the shared UIData; an unknown name leaves
                // it null, and Update then skips keyframe animation.
                if(nodedata.UIData.TimeLines.ContainsKey(nodedata.TimeLine))
                    this.timeline = nodedata.UIData.TimeLines[nodedata.TimeLine];
            }
        }
        
        // Adapterの初期化処理
        public virtual void Reset()
        {
            this.activenamedframe = null;
            // Forcing the field true first means the property below sees a change, and so sends
            // OnDisable, only when the data says the node starts disabled; a node starting enabled
            // gets no OnEnable here.
            this.enable = true;
            this.Enable = nodedata.Enable;
        }

        //====================================================
        // UI Event処理
	    //====================================================

        // Event Handler
        public delegate void UIEventHandler(object sender, UINodeAdapter target, ref UIEventArg e);

        // Event
        public event UIEventHandler Event;

        // Event Deliver
        public virtual void DeliveryEvent(object sender, UINodeAdapter target, ref UIEventArg e)
        {
            // Handlers receive the argument by reference, so a later handler sees IsProcessed or
            // other changes made by an earlier one.
            if (Event != null)
                Event(sender, target, ref e);
        }
    	
        // ベースイベント
		public void BaseEvent(object sender,UINodeAdapter target,ref UIEventArg arg)
		{
			switch (arg.Type)
			{
			case UIEventType.OnInput:
                // Input moves focus only from the node holding the root's focus, and only while it
                // is not in a Push or Release state.
                if (this.state != UIStateType.Push &&
                    this.state != UIStateType.Release &&
                    this.Root.Focus == this)
                {
                    // The branches are exclusive and checked up, down, left, right, so one input
                    // moves focus at most one step. IsProcessed is set only when a link exists,
                    // which lets an unhandled press reach other receivers.
                    if (arg.padstate.IsPress(Buttons.DPadUp) ||
                        arg.padstate.IsLeftStickUp())
                    {
                        if (this.NodeData.NaviUP != null)
                        {
                            this.Root.ChangeFocus(this.NodeData.NaviUP, UINaviType.Up);
                            arg.IsProcessed = true;
                        }
                    }
                    else if (arg.padstate.IsPress(Buttons.DPadDown) ||
                        arg.padstate.IsLeftStickDown())
                    {
                        if (this.NodeData.NaviDown != null)
                        {
                            this.Root.ChangeFocus(this.NodeData.NaviDown , UINaviType.Down);
                            arg.IsProcessed = true;
                        }
                    }
                    else if (arg.padstate.IsPress(Buttons.DPadLeft) ||
                        arg.padstate.IsLeftStickLeft())
                    {
                        if (this.NodeData.NaviLeft != null)
                        {
                            this.Root.ChangeFocus(this.NodeData.NaviLeft , UINaviType.Left);
                            arg.IsProcessed = true;
                        }
                    }
                    else if (arg.padstate.IsPress(Buttons.DPadRight) ||
                        arg.padstate.IsLeftStickRight())
                    {
                        if (this.NodeData.NaviRight != null)
                        {
                            this.Root.ChangeFocus(this.NodeData.NaviRight , UINaviType.Right);
                            arg.IsProcessed = true;
                        }
                    }
                }
				return;
			case UIEventType.OnDisable:
				SetNamedFrame("Disable");
				return;
			case UIEventType.OnEnable:
                // SetNamedFrame returns false when the node has no Focus frame or it is already
                // active, and in either case the node falls back to Normal.
                if (this.Root.Focus == this && SetNamedFrame("Focus"))
                {
                    State = UIStateType.Focus;
                    return;
                }
                else
                {
                    SetNamedFrame("Normal");
                    State = UIStateType.Normal;
                    return;
                }
			}
		}

        //====================================================
        // Dispose
        //====================================================

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here; subclasses release their own resources and call through to this method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }        

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization, and passes
        /// false so managed objects are not touched.
        /// </summary>
        ~UINodeAdapter()
        {
            this.Dispose(false);
        }
        
        //====================================================
        // Update、Draw処理
        //====================================================

        public virtual void Update(GameTime gametime)
        {
            // Base values are recopied from the data every frame, so anything assigned to these
            // properties from outside lasts only until the next Update unless the data itself
            // changes.
            this.position = this.nodedata.Position;
            // Angles are kept in degrees in the data and in radians at run time.
            this.angle = MathHelper.ToRadians(this.nodedata.Angle);
            this.scale = this.nodedata.Scale;
            this.origin = this.nodedata.Origin;
            this.priority = this.nodedata.Priority;
            this.visible = this.nodedata.Visible;
            // Only alpha comes from the data; RGB keeps Color. For example, Alpha 0.5 gives 127,
            // since the byte cast truncates 127.5.
            this.DrawColor = new Color(this.color.R, this.color.G, this.color.B, (byte)(255f * this.nodedata.Alpha));
            this.Text = this.nodedata.Text;

            // The timeline runs after the copy above and before the parent is applied, so its
            // keyframe values are relative to the parent.
            if (TimeLine != null)
            {
                UpdateTimeLine(gametime);
            }

            // Reads the parent's fields as they stand now, so the parent must already have updated
            // this frame for its combined values to be used. Angle and Priority are not inherited.
            if (this.Parent != null)
            {
                this.position += this.Parent.Position;
                this.scale *= this.parent.scale;
                if (this.parent.text != null && parent.text.Length > 0)
                {
                    // Text is rebuilt from the data every frame, so appending does not pile up; a
                    // child with empty text shows the parent's text.
                    this.Text += parent.text;
                }
                this.origin += this.Parent.Origin;
                // Channels combine by multiplication on a 0 to 1 scale. For example, child red 200
                // under parent red 128 gives 200 * 128 / 255 = 100.4, truncated to 100.
                byte r = (byte)(this.DrawColor.R * (this.Parent.DrawColor.R / 255f));
                byte g = (byte)(this.DrawColor.G * (this.Parent.DrawColor.G / 255f));
                byte b = (byte)(this.DrawColor.B * (this.Parent.DrawColor.B / 255f));
                byte a = (byte)(this.DrawColor.A * (this.Parent.DrawColor.A / 255f));
                this.DrawColor = new Color(r, g, b, a);
            }

        }

        public virtual void Draw(GameTime gametime,SpriteBatch sprite)
        {
        }

        // アニメーション更新処理
        private void UpdateTimeLine(GameTime gametime)
        {
            // The last key is indexed directly, so the timeline needs at least one key frame, with
            // keys ordered by time.
            List<KeyFrameData> keyframelist = this.TimeLine.KeyFrames;

            float endtime = keyframelist[keyframelist.Count - 1].Time;
            // Uses the root scene's timer rather than the node's own, so every node's timeline
            // follows the scene clock. A looping timeline wraps at the last key: an end of 1000
            // and a timer of 2300 give 300.
            float time = this.Root.Timer;
            if (this.TimeLine.IsLoop == true)
            {
                time = this.Root.Timer % endtime;
            }

            // キーフレーム処理
            if (time == 0)
            {
                GetTransformNormal(keyframelist[0]);
            }
            else if (time > endtime)
            {
                // Only a non-looping timeline can pass its end; it then holds the last key.
                GetTransformNormal(keyframelist[keyframelist.Count - 1]);
            }
            else
            {
                // key1 ends as the last key at or before time, and key2 as the first key after it.
                // key2 stays 0 when no key is later, and both stay 0 when time comes before the
                // first key.
                int key1 = 0;
                int key2 = 0;

                for (int i = 0; i < keyframelist.Count; i++)
                {
                    float keytime = keyframelist[i].Time;
                    if (keytime > time)
                    {
                        key2 = i;
                        break;
                    }
                    key1 = i;
                }
                float key1time = keyframelist[key1].Time;
                float key2time = keyframelist[key2].Time;
                // Fraction of the way from key1 to key2. For example, keys at 500 and 1000 with
                // time 750 give (500 - 750) / (500 - 1000) = 0.5.
                float param = (key1time - time) / (key1time - key2time);
                // The interpolation type of the later key decides how the span leading up to it is
                // filled.
                switch (keyframelist[key2].InterpolationType)
                {
                    // 補間しない
                    case InterpolationType.None:
                        GetTransformNormal(keyframelist[key1]);
                        break;
                    // 線形補間
                    case InterpolationType.Liner:
                        // Equal indices arise when time precedes the first key or there is only
                        // one key, and would otherwise divide by zero. At exactly the end time
                        // key2 wraps to 0, but param is 0, so key1's values result.
                        if (key1 == key2)
                            GetTransformNormal(keyframelist[key1]);
                        else
                            GetTransformLiner(keyframelist[key1], keyframelist[key2], param);
                        break;
                    case InterpolationType.Spline:
                        break;
                    default:
                        break;
                }
            }
        }

        // キーフレーム取得

        private void GetTransformNormal(KeyFrameData key)
        {
            // Each property is taken from the key only where its Use flag is set; unset ones keep
            // what Update copied from the data.
            if (key.UsePriority == true) this.Priority = key.Priority;
            if (key.useVisible == true) this.Visible = key.Visible;
			// Enable acts on the whole scene's IsEnable, and only when the root's exact type is
			// UISceneAdapter, not a subclass of it.
			if(key.UseEnable == true && this.Root.GetType() == typeof(UISceneAdapter)){
				UISceneAdapter scene = (UISceneAdapter)this.Root;
				scene.IsEnable = key.Enable;
			}
            if (key.UseSize == true) this.DrawRect = key.Rectangle;
            if (key.UsePosition == true) this.Position = key.Position;
            if (key.UseAngle == true) this.Angle = MathHelper.ToRadians(key.Angle);
            if (key.UseScale == true) this.Scale = key.Scale;
            // When both Alpha and Color are used, the Color line runs last, and the key colour,
            // alpha included, replaces the value set here.
            if (key.UseAlpha == true) this.DrawColor = new Color(this.Color.R, this.Color.G, this.Color.B, (byte)(255f * key.Alpha));
            if (key.UseColor == true) this.DrawColor = key.Color;
        }

        private void GetTransformLiner(KeyFrameData key1, KeyFrameData key2,float param)
        {
            // Priority and visibility are not interpolated; they hold key1's values for the whole
            // span.
            if (key1.UsePriority == true) this.Priority = key1.Priority;
            if (key1.useVisible == true) this.Visible = key1.Visible;
			if(key1.UseEnable == true || key2.UseEnable == true)
			{
				if(this.Root.GetType() == typeof(UISceneAdapter)){
					UISceneAdapter scene = (UISceneAdapter)this.Root;
					// Enable switches to key2's value only in the last tenth of the span, for
					// example at param 0.95.
					if(param > 0.9f){
						scene.IsEnable = key2.Enable;
					}
					else{
						scene.IsEnable = key1.Enable;
					}
				}	
			}
					
			if(key1.UseEnable == true && param <= 0.9f && this.Root.GetType() == typeof(UISceneAdapter))
			{
				UISceneAdapter scene = (UISceneAdapter)this.Root;
				scene.IsEnable = key1.Enable;
			}
            // Where a key lacks a Use flag, that end of the blend takes the current value, so a
            // span with one keyed end blends from or to the unkeyed value. DrawRect is not
            // recopied from the data, so here that is the last rectangle set.
            Rectangle rect1 = DrawRect;
            Rectangle rect2 = DrawRect;
            if (key1.UseSize == true) rect1 = key1.Rectangle;
            if (key2.UseSize == true) rect2 = key2.Rectangle;
            Rectangle r = new Rectangle();
            // Each field is lerped as a float and truncated to an int.
            r.X = (int)MathHelper.Lerp(rect1.X,rect2.X, param);
            r.Y = (int)MathHelper.Lerp(rect1.Y,rect2.Y, param);
            r.Width = (int)MathHelper.Lerp(rect1.Width,rect2.Width, param);
            r.Height = (int)MathHelper.Lerp(rect1.Height,rect2.Height, param);
            DrawRect = r;

            Vector2 pos1 = Position;
            Vector2 pos2 = Position;
            if (key1.UsePosition == true) pos1 = key1.Position;
            if (key2.UsePosition == true) pos2 = key2.Position;
            Position = Vector2.Lerp(pos1, pos2, param);

            float ang1 = Angle;
            float ang2 = Angle;
            if (key1.UseAngle == true) ang1 = MathHelper.ToRadians(key1.Angle);
            if (key2.UseAngle == true) ang2 = MathHelper.ToRadians(key2.Angle);
            Angle = MathHelper.Lerp(ang1, ang2, param);
            
            Vector2 scl1 = Scale;
            Vector2 scl2 = Scale;
            if (key1.UseScale == true) scl1 = key1.Scale;
            if (key2.UseScale == true) scl2 = key2.Scale;
            Scale = Vector2.Lerp(scl1, scl2, param);

            // A missing alpha counts as fully opaque. For example, a1 0, a2 1 and param 0.25 give
            // 0.25, stored as 63.
            float a1 = 1;
            float a2 = 1;
            if (key1.UseAlpha == true) a1 = key1.Alpha;
            if (key2.UseAlpha == true) a2 = key2.Alpha;
            float a = MathHelper.Lerp(a1, a2, param);

            Color col1 = Color;
            Color col2 = Color;
            if (key1.UseColor == true) col1 = key1.Color;
            if (key2.UseColor == true) col2 = key2.Color;
            // The key colours' own alpha is ignored here; alpha comes only from the blend above.
            float red = MathHelper.Lerp(col1.R, col2.R, param);
            float green = MathHelper.Lerp(col1.G, col2.G, param);
            float blue = MathHelper.Lerp(col1.B, col2.B, param);
            DrawColor = new Color((byte)red, (byte)green, (byte)blue, (byte)(255f*a));
        }

        private void GetTransformSprine(int time)
        {
        }

        //====================================================
        // NamedFrame処理
        //====================================================

        // アニメーションパターン取得
        public NamedFrameData GetNamedFrame(string name)
        {
            // Linear search by name that returns the first match; null when nothing matches or
            // there is no list.
            if (this.framelist != null)
            {
                foreach(NamedFrameData f in this.framelist)
                {
                    if (f.Name == name)
                    {
                        return f;
                    }
                }
            }
            return null;
        }

        // アニメーションパターン設定
        public bool SetNamedFrame(string name)
        {
            // 安全コード
            if (this.framelist != null)
            {
                foreach (NamedFrameData f in this.framelist)
                {
                    // A frame that is already active is skipped, so repeating the call does not
                    // restart its animation. False means no other frame of that name was found.
                    if (f.Name == name && this.activenamedframe != f)
                    {
                        this.activenamedframe = f;
                        // Both timers are moved to the frame, so on the next advance the range
                        // starts at the frame itself and its own command fires.
                        this.Timer = f.Frame;
                        this.OldTimer = f.Frame;
                        return true;
                    }
                }
            }
            return false;
           
        }

        public bool SetNamedFrame(NamedFrameData nframe)
        {
            // 安全コード
            if (nframe != null && this.activenamedframe != nframe)
            {
                this.activenamedframe = nframe;
                this.Timer = nframe.Frame;
                this.OldTimer = nframe.Frame;
                return true;
            }
            return false;

        }
        
        // アニメーション更新処理
        protected void UpdateNamedFrame()
        {
            // Must run after Timer and OldTimer advance. Every frame whose position lies between
            // them takes effect, in list order, so a large time step still triggers frames it
            // skipped over.
            if (this.framelist != null)
            {
                foreach (NamedFrameData f in this.framelist)
                {
                    // The Stop and Jump cases below change Timer inside this loop, so later frames
                    // in the list are tested against the new range.
                    if (f.Frame >= OldTimer && f.Frame <= Timer)
                    {
                        this.activenamedframe = f;
                        NamedFrameType c = f.Command;
                        switch (c)
                        {
                            // 継続

                            case NamedFrameType.Play:
                                this.IsPlay = true;
                                //====================================================
                                // UINodeの登録
                                UIEventArg playarg = new UIEventArg();
                                playarg.Type = UIEventType.OnAnimetionPlay;
                                this.Root.SendMessage(this, this, ref playarg);
                                //====================================================
                                break;

                            // 停止

                            case NamedFrameType.Stop:
                                // Pinning both timers to the stop frame keeps the clock there
                                // while IsPlay is false.
                                this.IsPlay = false;
                                this.Timer = f.Frame;
                                this.OldTimer = f.Frame;
                                UIEventArg stoparg = new UIEventArg();
                                stoparg.Type = UIEventType.OnAnimetionStop;
                                this.Root.SendMessage(this, this, ref stoparg);
                                // When the node is in the InFocus or OutFocus state, reaching a
                                // Stop moves it to the Focus or Normal frame and state.
                                if (this.State == UIStateType.InFocus)
                                {
                                    SetNamedFrame("Focus");
                                    this.state = UIStateType.Focus;
                                }
                                else if (this.State == UIStateType.OutFocus)
                                {
                                    SetNamedFrame("Normal");
                                    this.state = UIStateType.Normal;
                                }
                                break;

                            // ジャンプループ

                            case NamedFrameType.Jump:
                            case NamedFrameType.JumpandPlay:
                            case NamedFrameType.JumpandStop:

                                this.IsPlay = true;
                                //====================================================
                                // UINodeの登録

                                UIEventArg jumparg = new UIEventArg();
                                jumparg.Type = UIEventType.OnAnimetionLoop;
                                this.Root.SendMessage(this, this, ref jumparg);

                                //====================================================

                                foreach (NamedFrameData frame in this.framelist)
                                {
                                    // Jumps to the frame named by JumpFrame. If several share that
                                    // name the last one wins, and an unknown name leaves the timer
                                    // unchanged, so play continues.
                                    if (frame.Name == f.JumpFrame)
                                    {
                                        this.Timer = frame.Frame;
                                        this.OldTimer = frame.Frame;
                                    }
                                }
                                // JumpandStop first jumps like the others, then halts there.
                                if (f.Command == NamedFrameType.JumpandStop)
                                {
                                    this.IsPlay = false;
                                }
                                break;
                        }
                    }
                }
            }
        }

        //====================================================

        public virtual void ChangeFocus(string name , UINaviType navi)
        {
        }

        /// <summary>
        /// Does nothing here; only the root's override routes events, which is why nodes send
        /// through Root.
        /// </summary>
        public virtual void SendMessage(object sender, UINodeAdapter target, ref UIEventArg e)
        {
        }
    }
}
