/*
 * Builds and runs one UI scene. It creates an adapter for each drawable node of its SceneData,
 * keeps them by index and by name, and acts as Root for all of them. Each Update advances the
 * scene's timer, runs its named frame commands, then updates every node, whose timelines use that
 * timer as their clock. SendMessage routes events to the scene, to one node, or to all nodes until
 * one handles them. ChangeScene starts a transition frame, and SceneEvent queues the next scene
 * with the UIManager when that animation stops.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OctagonLibrary.UI
{
    public class UISceneAdapter : UINodeAdapter
    {
        /// <summary>
        /// Indexed by NodeData.Index. Array order is the update order, the draw order and the order
        /// in which broadcast events are offered.
        /// </summary>
        protected UINodeAdapter[] NodeAdapters;

        // シーン遷移用のNamedFrameデータを格納
        private NamedFrameData TransFromFrame;
        /// <summary>
        /// These stay null when the scene has no frame of the matching name, and SetTransition then
        /// returns false for that preset.
        /// </summary>
        private NamedFrameData TransToFrame;
        private NamedFrameData TransBackFromFrame;
        private NamedFrameData TransBackToFrame;
        private NamedFrameData NormalFrame;

        // シーン遷移フラグ
        private NamedFramePresetType TransitionState;

        // シーン遷移用文字列
        private string NextScene;


        // データ参照
        private SceneData scenedata;
        public SceneData SceneData {
            get { return scenedata; }
        }

        // 使用するPadIndex1の指定
        private Microsoft.Xna.Framework.PlayerIndex padindex;
        public Microsoft.Xna.Framework.PlayerIndex PadIndex {
            get { return padindex; }
            set { padindex = value; }
        }
        public bool usePadIndex1 { get; set; }

        public bool usePadIndex2 { get; set; }

        public Microsoft.Xna.Framework.PlayerIndex PadIndex2 {
            get; set;
        }

        // 有効/無効
        private bool isenable=false;
        /// <summary>
        /// Starts false. Timeline keys with Enable set it, and InternalChangeScene clears it when
        /// leaving.
        /// </summary>
        public bool IsEnable {
            get { return isenable; }
            set { isenable = value; }
        }
        
        // シーンのアクティブフラグ
        private bool isactive = true;
        public bool IsActive {
            get { return isactive; }
            set { isactive = value; }
        }

        // 初期化済み
        public bool IsInit { get; private set; }

        // マネージャ
        private UIManager manager;
        public UIManager UIManager {
            get { return manager; }
            set { manager = value; }
        }

        // 配置済みのNode辞書型
        private Dictionary<string, UINodeAdapter> adapters = new Dictionary<string, UINodeAdapter>();
        public Dictionary<string, UINodeAdapter> Adapters
        {
            get { return adapters; }
        }

        /// <summary>
        /// True from ChangeScene until Reset clears NextScene; InternalChangeScene leaves it set.
        /// </summary>
        public bool isChangeScene {
            get { return NextScene != null; }
        }

        // 生成時のコールバック
        public UICallBack CreateCallBack { get; set; }

        // Scene辞書
        private static Dictionary<string,UISceneAdapter> SceneDic = new Dictionary<string,UISceneAdapter>();
        /// <summary>
        /// The registry is static and shared by all scenes. A scene registered under a name is
        /// reused by InternalChangeScene instead of a new one being built, and registering the same
        /// name again replaces the earlier entry.
        /// </summary>
        public static void SetLinkScene(UISceneAdapter adapter)
        {
            // リンクシーン用の登録
            if (SceneDic.ContainsKey(adapter.NodeData.Name))
                SceneDic.Remove(adapter.NodeData.Name);
            SceneDic.Add(adapter.NodeData.Name, adapter);
        }

        //====================================================
        // コンストラクタ
        //====================================================

        public UISceneAdapter(NodeData scenedata) : base(scenedata)
        {
            // PadIndexフラグ設定

            this.usePadIndex1 = true;
            this.usePadIndex2 = false;

            // 初期化前判定
            this.IsInit = false;

            this.usePadIndex2 = false;
            this.PadIndex2 = Microsoft.Xna.Framework.PlayerIndex.Two;

            // Only an object whose exact type is SceneData is set up; for any other type the frame
            // list, node array and scene handler are all left unset.
            if (scenedata.GetType() == typeof(SceneData))
            {
                // キャスト
                this.scenedata = (SceneData)scenedata;

                // 親はいないので、「this]参照
                this.Root = this;

                // NamedFrameDataの取得
                this.framelist = this.scenedata.NamedFrame;

                //配置済みnamedFrame格納
                foreach (NamedFrameData namedframe in this.framelist)
                {
                    // Preset frames are matched by exact name; if names repeat, the last one in
                    // the list is kept.
                    switch (namedframe.Name)
                    {
                        case "TransFrom":
                            this.TransFromFrame = namedframe;
                            break;
                        case "TransTo":
                            this.TransToFrame = namedframe;
                            break;
                        case "TransBackFrom":
                            this.TransBackFromFrame = namedframe;
                            break;
                        case "TransBackTo":
                            this.TransBackToFrame = namedframe;
                            break;
                        case "Normal":
                            this.NormalFrame = namedframe;
                            break;

                    }
                }

                // Nodeの生成
                this.scenedata.BuildDrawable();
                // BuildDrawable runs first so that DrawNodes is filled; passing the scene data as
                // parent marks which nodes hang directly off the scene.
                CreateNodeAdapter(this.scenedata.DrawNodes, scenedata);
                
                //====================================================
                // UINodeの登録

                this.Event += new UIEventHandler(SceneEvent);

                //====================================================.
            }
        }
    
        //====================================================
        // Dispose処理
        // Nodeのメモリ解放
        //====================================================
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each non-null node is disposed before the base cleanup runs.
                if (this.NodeAdapters.Length > 0)
                {
                    foreach (UINodeAdapter n in NodeAdapters)
                    {
                        if (n != null)
                            n.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        // 再帰処理
        // 配置、生成

        protected void CreateNodeAdapter(List<NodeData> nodes, NodeData parent)
        {
            // Nodeデータリストから配置
            // Node数で配列作成
            NodeAdapters = new UINodeAdapter[nodes.Count];

            // Each node lands at its own Index, so indices must be unique and below the node
            // count. A parent is looked up in the array, so it must come earlier in the list, or
            // the child is left without one.
            foreach (NodeData n in nodes)
            {
                // 種類取得
                switch (n.Type)
                {
                    case NodeType.Counter:
                        NodeAdapters[n.Index] = new UICounterNodeAdapter(n);
                        break;
                    case NodeType.Image:
                        NodeAdapters[n.Index] = new UIImageNodeAdapter(n);
                        break;
                    case NodeType.ImagePresenter:
                        NodeAdapters[n.Index] = new UIImagePresenterNodeAdapter(n);
                        break;
                    case NodeType.Skin:
                        NodeAdapters[n.Index] = new UISkinNodeAdapter(n);
                        break;
                    case NodeType.Text:
                        NodeAdapters[n.Index] = new UITextNodeAdapter(n);
                        break;
                    case NodeType.LocalizedText:
                        NodeAdapters[n.Index] = new UILocalizedTextNodeAdapter(n);
                        break;
                    case NodeType.NineGrid:
                        NodeAdapters[n.Index] = new UINineGridNodeAdapter(n);
                        break;
                    case NodeType.Button:
                        NodeAdapters[n.Index] = new UIButtonNodeAdapter(n);
                        break;
                    case NodeType.ProgressBar:
                        NodeAdapters[n.Index] = new UIProgressBarNodeAdapter(n);
                        break;
                    case NodeType.Cursor:
                        NodeAdapters[n.Index] = new UICursorNodeAdapter(n);
                        break;
                    // List, SelectBox, ScrollBar, ScrollEnd and any unlisted type get the plain
                    // adapter, which draws nothing and keeps only transform, focus and animation
                    // state.
                    case NodeType.List:
                        NodeAdapters[n.Index] = new UINodeAdapter(n);
                        break;
                    case NodeType.SelectBox:
                        NodeAdapters[n.Index] = new UINodeAdapter(n);
                        break;
                    case NodeType.ScrollBar:
                        NodeAdapters[n.Index] = new UINodeAdapter(n);
                        break;
                    case NodeType.ScrollEnd:
                        NodeAdapters[n.Index] = new UINodeAdapter(n);
                        break;
                    default:
                        NodeAdapters[n.Index] = new UINodeAdapter(n);
                        break;
                }

                // 配置済み辞書に加える
                adapters[n.Name] = NodeAdapters[n.Index];

                // 参照の設定
                // シーン辞書
                adapters[n.Name].Root = this;

                // 親の設定
                if (n.Parent == parent)
                {
                    // Nodes hung directly off the scene data take the scene as parent; nodes with
                    // no parent get none.
                    NodeAdapters[n.Index].Parent = this;
                }
                else if (n.Parent != null)
                {
                    NodeAdapters[n.Index].Parent = NodeAdapters[n.Parent.Index];
                }
            }
        }

       //====================================================
       // 更新処理
       //====================================================

        public override void Reset()
        {
            // Returns the scene to its start: clocks at zero and no pending change. The base Reset
            // then clears the active frame, so that SetTransition below can apply a frame again.
            this.IsInit = false;

            this.Timer = 0;
            this.OldTimer = 0;

            this.NextScene = null;

            base.Reset();
            if (this.NodeAdapters.Length > 0)
            {
                foreach (UINodeAdapter n in NodeAdapters)
                {
                    // Each node goes back to its data's Enable state, which may send OnDisable
                    // through this scene.
                    n.Reset();
                }
            }

            if (this.scenedata != null && this.scenedata.DefaultFocus != null)
            {
                // Default focus uses the Down direction, so a disabled default node hands focus
                // along its NaviDown links.
                ChangeFocus(this.scenedata.DefaultFocus, UINaviType.Down);
            }

            if (this.CreateCallBack != null)
            {
                // The callback runs once the nodes and focus are in their start state, before the
                // opening animation is chosen.
                CreateCallBack();
            }

            // アニメーション番号を自動的に設定
            if (SetTransition(NamedFramePresetType.TransFrom) == false)
            {
                // A scene without a TransFrom frame goes straight to its Normal frame.
                SetTransition(NamedFramePresetType.Normal);
            }
        }

        protected virtual void InternalUpdate(GameTime gametime)
        {
            base.Update(gametime);
        }

       public override void Update(GameTime gametime)
       {
           // Marks that the scene has run at least one Update since it was built or Reset.
           this.IsInit = true;

            // アニメーション更新
            if (IsPlay == true)
            {
                // OldTimer keeps the previous value, so UpdateNamedFrame can catch frames crossed
                // by this step; while stopped, neither value moves. Only the Milliseconds
                // component of the elapsed time is added.
                this.OldTimer = this.Timer;
                this.Timer += gametime.ElapsedGameTime.Milliseconds;
            }

            // NamedFrame処理
            UpdateNamedFrame();

            // Nodes update after the named frame commands, so their timelines read the timer
            // advanced this frame. A child that comes before its parent in the array reads the
            // parent's values from the previous frame.
            if (this.NodeAdapters.Length > 0)
            {
                foreach (UINodeAdapter n in NodeAdapters)
                {
                    n.Update(gametime);
                }
            }
        }

       public override void Draw(GameTime gametime, SpriteBatch sprite)
       {
            // Nodes are drawn in array order.
            if (this.NodeAdapters.Length > 0)
            {
                foreach (UINodeAdapter n in NodeAdapters)
                {
                    // 表示状態をチェック
                    // 非表示だとTransformが狂うので代用として
                    if (n.Visible)
                        n.Draw(gametime, sprite);
                }
            }
        }
        
        /// <summary>
        /// Returns null for an unknown name.
        /// </summary>
        public UINodeAdapter GetAdapter(string name)
        {
            if (this.adapters.ContainsKey(name))
                return adapters[name];

            return null;
        }

        //====================================================
        // UIEvent処理
        //====================================================

        public override void ChangeFocus(string name , UINaviType navi)
        {
            // An unknown name leaves focus unchanged and sends no events.
            if (this.Adapters.ContainsKey(name))
            {
                UIEventArg navioutevent = new UIEventArg();
                navioutevent.Type = UIEventType.OnOutFocus;

                if (this.Focus != null)
                {
                    // The old focus receives OnOutFocus before the search, whether or not focus
                    // will actually move.
                    SendMessage(this, focus, ref navioutevent);
                }

                string candidatename = name;

                // Walks from the named node in the given direction until it finds an enabled node.
                // For example, Down to a disabled B whose NaviDown is an enabled C focuses C. The
                // walk ends without a change at a null link, an unknown name or a return to the
                // starting name.
                while (Adapters.ContainsKey(candidatename))
                {
                    UINodeAdapter candidate = Adapters[candidatename];
                    
                    if (candidate.Enable == true)
                    {
                        this.focus = candidate;
                        break;
                    }
                    else
                    {
                        switch (navi)
                        {
                            case UINaviType.Up:
                                candidatename = candidate.NodeData.NaviUP;
                                break;
                            case UINaviType.Down:
                                candidatename = candidate.NodeData.NaviDown;
                                break;
                            case UINaviType.Left:
                                candidatename = candidate.NodeData.NaviLeft;
                                break;
                            case UINaviType.Right:
                                candidatename = candidate.NodeData.NaviRight;
                                break;
                            case UINaviType.TabForward:
                                candidatename = candidate.NodeData.NaviTabForward;
                                break;
                            case UINaviType.TabBackForward:
                                candidatename = candidate.NodeData.NaviTabBackForward;
                                break;
                        }
                        
                        if (candidatename == null || candidatename == name)
                        {
                            break;
                        }
                    }
                }

                UIEventArg naviinevent = new UIEventArg();
                naviinevent.Type = UIEventType.OnInFocus;

                // If no enabled node was reached, the previous focus stays and receives OnInFocus
                // right after its OnOutFocus.
                if (this.Focus != null)
                {
                    SendMessage(this, focus, ref naviinevent);
                }
            }
        }

        // SceneAdapter側の分岐で判定
        // UIEvent個々のSanderに処理を以上発生しない為の安全コードと判定

        public override void SendMessage(object sender,UINodeAdapter target, ref UIEventArg e)
        {
            // トランジSUION中の処理を省く
            if (e.Type == UIEventType.OnInput && this.TransitionState != NamedFramePresetType.Normal && this.scenedata.InterruptTransitions == false)
            { 
                // Input is dropped while any transition other than Normal is running, unless the
                // scene data allows interrupting transitions; other event types still pass.
                return;
            }
            
            // Events a node raises about itself name that node as target and reach only its
            // handlers; the scene's own events, such as its animation stops, go to BaseEvent and
            // SceneEvent.
            if (target == this)
            {
                DeliveryEvent(sender,target, ref e);                
            }
            else if (this.NodeAdapters.Length > 0)
            {
                // A target that is neither this scene nor in the array receives nothing.
                foreach (UINodeAdapter n in NodeAdapters)
                {
                    if (n == target)
                    {
                        n.DeliveryEvent(sender,target, ref e);
                        break;
                    }
                    else if(target == null)
                    {
                        // A null target is a broadcast: nodes are offered the event in array order
                        // until a handler sets IsProcessed, which BaseEvent does when the focused
                        // node moves focus.
                        n.DeliveryEvent(sender, target , ref e);
                        if (e.IsProcessed == true)
                        {
                            break;
                        }
                    }
                }
            }
        }

        //====================================================
        // Scene遷移処理
        //====================================================

        public void ChangeScene(string scenename, NamedFramePresetType transition = NamedFramePresetType.TransTo)
        {
            // 遷移フラグの記録
            this.NextScene = scenename;

            // 遷移アニメナンバーの取得
            // falseは指定のアニメナンバーが見つからなかった場合
            if (SetTransition(transition) == false)
            {
                // If the requested transition frame is missing or already active, the change
                // happens at once; otherwise it waits for SceneEvent to see that animation's Stop.
                InternalChangeScene(NextScene);
            }
        }

        /// <summary>
        /// Queues the next scene with the UIManager and disables this one. A scene registered with
        /// SetLinkScene is reused; otherwise a new one is built from the shared UIData. A null or
        /// unknown name still disables this scene.
        /// </summary>
        private void InternalChangeScene(string scenename)
        {
            if (scenename != null)
            {
                if (SceneDic.ContainsKey(scenename))
                {
                    UISceneAdapter adapter = SceneDic[scenename];

                    // TO情報を設定
                    this.UIManager.AddTask(adapter);
                }
                else
                {
                    UIData data = this.NodeData.UIData;
                    if (data.Scenes.ContainsKey(scenename))
                    {
                        // 新しいシーンの作成
                        UISceneAdapter newscene = new UISceneAdapter(data.Scenes[scenename]);
                        // TO情報を設定
                        this.UIManager.AddTask(newscene);
                        this.IsEnable = false;
                    }
                }
            }
            this.IsEnable = false;
        }

        // セーフティ付きSet処理

        public bool SetTransition(NamedFramePresetType frametype)
        {
            // Each preset returns true and records TransitionState only when its frame exists and
            // was not already active; on false, TransitionState keeps its previous value.
            switch (frametype)
            {
                case NamedFramePresetType.TransFrom:
                    if (SetNamedFrame(TransFromFrame))
                    {
                        this.TransitionState = NamedFramePresetType.TransFrom;
                        return true;
                    }
                    break;

                case NamedFramePresetType.TransTo:
                    if (SetNamedFrame(TransToFrame))
                    {
                        this.TransitionState = NamedFramePresetType.TransTo;
                        return true;
                    }
                    break;

                case NamedFramePresetType.TransBackFrom:
                    if (SetNamedFrame(TransBackFromFrame))
                    {
                        this.TransitionState = NamedFramePresetType.TransBackFrom;
                        return true;
                    }
                    break;

                case NamedFramePresetType.TransBackTo:
                    if (SetNamedFrame(TransBackToFrame))
                    {
                        this.TransitionState = NamedFramePresetType.TransBackTo;
                        return true;
                    }
                    break;

                case NamedFramePresetType.Normal:
                    if (SetNamedFrame(NormalFrame))
                    {
                        this.TransitionState = NamedFramePresetType.Normal;
                        return true;
                    }
                    break;
            }
            return false;
        }

        //====================================================
        // Scene独自のイベント
        //====================================================

        public void SceneEvent(object sender,UINodeAdapter target,ref UIEventArg arg)
        {
            // Only the scene's own Stop frames reach this, since events a node raises about itself
            // are addressed to that node.
            switch (arg.Type)
            {
                case UIEventType.OnAnimetionStop:
                    // A stop at the end of TransTo or TransBackTo carries out the pending change.
                    // Any other stop, such as the end of TransFrom, settles the scene on its
                    // Normal frame.
                    if (TransitionState == NamedFramePresetType.TransBackTo || TransitionState == NamedFramePresetType.TransTo)
                    {
                        // 確認処理は内部に記述
                        InternalChangeScene(NextScene);
                    }
                    else
                    {
                        SetTransition(NamedFramePresetType.Normal);
                    }
                    break;
            }
        }
    }
}
