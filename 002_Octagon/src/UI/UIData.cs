/*
 * Holds the data a UI editor works on: one UIData owns name-keyed dictionaries of textures,
 * cut-out parts, timelines, scenes and skins, and the other types point back to it to turn names
 * into objects. Scenes and skins are trees of NodeData whose subclasses add per-widget settings.
 * Clone copies a tree through the virtual InternalClone, so each subclass builds its own instance
 * before the base copies the shared fields and the children. BuildDrawable flattens a tree into an
 * indexed draw list and a name lookup, and must run before those are read. KeyFrameData pairs each
 * animatable property with a flag set when the value differs from the defaults.
 */
using System;
using System.Collections.Generic;
using OctagonLibrary.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
namespace OctagonLibrary.UI
{
    /// <summary>
    /// UI编辑环境的面板数据
    /// </summary>
    public class UIData : IDisposable
    {
        private SpriteFont font;
        private LocalizedTextDictionary textlist;
        private ContentManager content;
        /// <summary>
        /// Each dictionary is keyed by the item's name at the time it was added. Add methods keep
        /// the first item for a key, and Remove methods search by reference, so an item renamed
        /// after being added can still be removed.
        /// </summary>
        private Dictionary<string, Filedata> files = new Dictionary<string, Filedata>();
        private Dictionary<string, PartsData> parts = new Dictionary<string, PartsData>();
        private Dictionary<string, TimeLineData> timelines = new Dictionary<string, TimeLineData>();
        private Dictionary<string, SceneData> scenes = new Dictionary<string, SceneData>();
        private Dictionary<string, SkinData> skins = new Dictionary<string, SkinData>();
        public Dictionary<string, Filedata> Files { get { return files; } }
        public Dictionary<string, PartsData> Parts { get { return parts; } }
        public Dictionary<string, TimeLineData> TimeLines { get { return timelines; } }
        public Dictionary<string, SceneData> Scenes { get { return scenes; } }
        public Dictionary<string, SkinData> Skins { get { return skins; } }

        public SpriteFont Font
        {
            get { return font; }
            set { font = value; }
        }

        public LocalizedTextDictionary TextList
        {
            get { return textlist; }
            set { textlist = value; }
        }

        public ContentManager Content
        {
            get { return content; }
        }

        public UIData()
        {
        }

        public void Dispose()
        {
        }

        public void AddFileData(Filedata data)
        {
            // A duplicate asset name is ignored and the texture already registered stays; the
            // caller gets no signal that its Filedata was not stored.
            if (!Files.ContainsKey(data.AssetName))
            {
                Files[data.AssetName] = data;
            }
        }

        public void RemoveFileData(Filedata data)
        {
            // Looks the entry up by object reference rather than by key, so a Filedata whose
            // AssetName changed after it was added is still found.
            foreach (KeyValuePair<string, Filedata> item in files)
            {
                if (item.Value == data)
                {
                    // Breaking straight after Remove matters: the dictionary has just changed, and
                    // advancing the enumerator again would throw InvalidOperationException.
                    files.Remove(item.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// This class has no AddPartsData; a PartsData enters the dictionary through its own Name
        /// setter.
        /// </summary>
        public void RemovePartsData(PartsData data)
        {
            foreach (KeyValuePair<string, PartsData> item in Parts)
            {
                if (item.Value == data)
                {
                    Parts.Remove(item.Key);
                    break;
                }
            }
        }
        /// <summary>
        /// Stored under Name as it is at this moment; setting Name later does not move the entry,
        /// though RemoveTimeLineData still finds it by reference.
        /// </summary>
        public void AddTimeLineData(TimeLineData data)
        {
            if (!timelines.ContainsKey(data.Name))
            {
                timelines[data.Name] = data;
            }
        }

        public void RemoveTimeLineData(TimeLineData data)
        {
            foreach (KeyValuePair<string, TimeLineData> item in timelines)
            {
                if (item.Value == data)
                {
                    timelines.Remove(item.Key);
                    break;
                }
            }
        }

        public void AddSceneData(SceneData data)
        {
            // Same first-wins rule as the other Add methods; a later scene with an existing Name
            // is dropped.
            if (!scenes.ContainsKey(data.Name))
            {
                scenes[data.Name] = data;
            }
        }

        public void RemoveSceneData(SceneData data)
        {
            foreach (KeyValuePair<string, SceneData> item in scenes)
            {
                if (item.Value == data)
                {
                    scenes.Remove(item.Key);
                    break;
                }
            }
        }

        public void AddSkinData(SkinData data)
        {
            if (!skins.ContainsKey(data.Name))
            {
                skins[data.Name] = data;
            }
        }

        public void RemoveSkinData(SkinData data)
        {
            foreach (KeyValuePair<string, SkinData> item in skins)
            {
                if (item.Value == data)
                {
                    skins.Remove(item.Key);
                    break;
                }
            }
        }

    }

    /// <summary>
    /// UIData内のテクスチャコレクションクラス
    /// </summary>
    public class Filedata
    {
        /// <summary>
        /// Pairs a loaded texture with the asset name that UIData.Files and PartsData.File use as
        /// the key.
        /// </summary>
        private Texture2D texture;
        private string asset;

        /// <summary>
        /// テクスチャ
        /// </summary>
        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        /// <summary>
        /// アセット名
        /// </summary>
        public string AssetName
        {
            get { return asset; }
            set { asset = value; }
        }

        public Filedata()
        {
        }

        public Filedata(GraphicsDevice device, string filename)
        {
        }
    }

    /// <summary>
    /// 部品項目
    /// </summary>
    public class PartsData
    {
        /// <summary>
        /// The owning UIData, required because Name, File and GetTexture all dereference it.
        /// </summary>
        private UIData uidata;
        private string partname;
        /// <summary>
        /// Source rectangle inside the texture, stored as given with no check against the texture's
        /// size.
        /// </summary>
        private Rectangle cutrect;
        private string file;
        public UIData UIData { get { return uidata; } }
        /// <summary>
        /// Renaming keeps UIData.Parts in step: the entry under the old name is removed and the
        /// part is stored under the new one, replacing any part already there. Example: renaming
        /// "btn" to "btn2" leaves Parts["btn2"] pointing here and no "btn" key. A null value is
        /// ignored and the old name stays.
        /// </summary>
        public string Name
        {
            get { return partname; }
            set
            {
                if (value != null)
                {
                    if (partname != null && uidata.Parts.ContainsKey(partname))
                    {
                        uidata.Parts.Remove(partname);
                    }
                    partname = value;
                    uidata.Parts[partname] = this;
                }
            }
        }
        public Rectangle CutRectangle
        {
            get { return cutrect; }
            set { cutrect = value; }
        }
        /// <summary>
        /// Only names already in UIData.Files are accepted; an unknown or null name is ignored
        /// without error and the previous file is kept, so the Filedata must be added first.
        /// </summary>
        public string File
        {
            get { return file; }
            set
            {
                if (value != null && uidata.Files.ContainsKey(value))
                {
                    file = value;
                }
            }
        }

        public PartsData(UIData data)
        {
            uidata = data;
        }

        /// <summary>
        /// Checks Files again because the file may have been removed after File was set; in that
        /// case, or if no file was ever set, the result is null rather than an exception.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (file != null && uidata.Files.ContainsKey(file))
            {
                return uidata.Files[file].Texture;
            }
            return null;
        }
    }

    /// <summary>
    /// タイムライン項目
    /// </summary>
    public class TimeLineData
    {
        /// <summary>
        /// Name doubles as the key in UIData.TimeLines but is not kept in sync with it after the
        /// timeline is added.
        /// </summary>
        private string name;
        private bool isloop;
        /// <summary>
        /// Keyframes in insertion order; nothing here sorts them by Time.
        /// </summary>
        private List<KeyFrameData> keyframes = new List<KeyFrameData>();
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public bool IsLoop
        {
            get { return isloop; }
            set { isloop = value; }
        }
        public List<KeyFrameData> KeyFrames { get { return keyframes; } }

        public TimeLineData()
        {
        }
    }

    /// <summary>
    /// キーフレーム項目
    /// </summary>
    public class KeyFrameData
    {
        /// <summary>
        /// Shared baseline built with every field at its initializer value, and the setters compare
        /// against it. Because Default exposes this instance, setting a property on it changes the
        /// baseline for every later comparison.
        /// </summary>
        private static KeyFrameData def = new KeyFrameData();
        //各値はデフォルト値と違っていたら使用する
        private InterpolationType interpolation;
        /// <summary>
        /// Time and InterpolationType have no Use flag, so every keyframe carries them.
        /// </summary>
        private int time = 0;
        private float nodevalue = 0;
        private bool usevalue = false;
        private float alpha = 1f;
        private bool usealpha = false;
        private Vector2 position = Vector2.Zero;
        private float angle = 0f;
        private Vector2 scale = new Vector2(1f, 1f);
        private Vector2 origin = Vector2.Zero;
        private bool useposition = false;
        private bool useangle = false;
        private bool usescale = false;
        private bool useorigin = false;
        private float priority = 0f;
        private bool usepriority = false;
        private bool visible = true;
        private bool usevisible = false;
        private bool enable = true;
        private bool useenable = false;
        private Color color = Color.White;
        private bool usecolor = false;
        private Rectangle rect = Rectangle.Empty;
        private bool usesize = false;
        public static KeyFrameData Default { get { return def; } }
        /// <summary>
        /// Example: setting 0.5 sets UseAlpha, and setting 1 again clears it, so the flag reflects
        /// the last assignment, not whether the value was ever changed.
        /// </summary>
        public float Alpha
        {
            get { return alpha; }
            set
            {
                if (value != def.Alpha)
                {
                    usealpha = true;
                }
                else
                {
                    usealpha = false;
                }
                alpha = value;
            }
        }
        public InterpolationType InterpolationType
        {
            get { return interpolation; }
            set { interpolation = value; }
        }
        public int Time
        {
            get { return time; }
            set { time = value; }
        }
        /// <summary>
        /// The comparison is exact float equality, so even 0.0001 counts as a change and sets
        /// UseValue.
        /// </summary>
        public float Value
        {
            get { return nodevalue; }
            set
            {
                if (value != def.Value)
                {
                    usevalue = true;
                }
                else
                {
                    usevalue = false;
                }
                nodevalue = value;
            }
        }
        public bool UseValue { get { return usevalue; } }
        /// <summary>
        /// Vector2 equality compares both components; (0, 5) differs from Zero and sets
        /// UsePosition.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set
            {
                if (value != def.Position)
                {
                    useposition = true;
                }
                else
                {
                    useposition = false;
                }
                position = value;
            }
        }
        public float Angle
        {
            get { return angle; }
            set
            {
                if (value != def.Angle)
                {
                    useangle = true;
                }
                else
                {
                    useangle = false;
                }
                angle = value;
            }
        }
        /// <summary>
        /// The baseline is (1, 1), not zero, so assigning Vector2.Zero marks the scale as used.
        /// </summary>
        public Vector2 Scale
        {
            get { return scale; }
            set
            {
                if (value != def.Scale)
                {
                    usescale = true;
                }
                else
                {
                    usescale = false;
                }
                scale = value;
            }
        }
        public Vector2 Origin
        {
            get { return origin; }
            set
            {
                if (value != def.Origin)
                {
                    useorigin = true;
                }
                else
                {
                    useorigin = false;
                }
                origin = value;
            }
        }
        public bool UsePosition { get { return useposition; } }
        public bool UseAngle { get { return useangle; } }
        public bool UseScale { get { return usescale; } }
        public bool UseOrigin { get { return useorigin; } }
        public float Priority
        {
            get { return priority; }
            set
            {
                if (value != def.Priority)
                {
                    usepriority = true;
                }
                else
                {
                    usepriority = false;
                }
                priority = value;
            }
        }
        /// <summary>
        /// The baseline is true, so UseVisible is set only when the keyframe hides the node.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (value != def.Visible)
                {
                    usevisible = true;
                }
                else
                {
                    usevisible = false;
                }
                visible = value;
            }
        }
        /// <summary>
        /// The baseline is true, so UseEnable is set only when the keyframe disables the node.
        /// </summary>
        public bool Enable
        {
            get { return enable; }
            set
            {
                if (value != def.Enable)
                {
                    useenable = true;
                }
                else
                {
                    useenable = false;
                }
                enable = value;
            }
        }
        public bool UsePriority { get { return usepriority; } }
        public bool useVisible { get { return usevisible; } }
        public bool UseEnable { get { return useenable; } }
        /// <summary>
        /// Unlike the other setters this tests for opaque white directly instead of asking the
        /// baseline instance, so changing Default.Color does not affect UseColor. Any channel below
        /// 255, alpha included, sets the flag.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                if (value.A == 255 && value.R == 255 && value.G == 255 && value.B == 255)
                {
                    usecolor = false;
                }
                else
                {
                    usecolor = true;
                }
                color = value;
            }
        }
        public bool UseColor { get { return usecolor; } }
        /// <summary>
        /// The baseline is Rectangle.Empty, so any rectangle other than all zeros sets UseSize; the
        /// flag is named after size rather than after this property.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return rect; }
            set
            {
                if (value != def.Rectangle)
                {
                    usesize = true;
                }
                else
                {
                    usesize = false;
                }
                rect = value;
            }
        }
        public bool UseSize { get { return usesize; } }
        public bool UseAlpha { get { return usealpha; } }

        public KeyFrameData()
        {
        }
    }

    /// <summary>
    /// ノード項目
    /// </summary>
    public class NodeData
    {
        //表示ノードの番号
        private int index;

        //ノードが所属するUIDATA
        private UIData uidata;

        //親ノードがない場合はNULLになる
        private NodeData parent;

        //名前
        private string name;

        //ノードの種類
        private NodeType type;

        //レイアウトのアニメーション
        private string timeline;

        //左の隣接ノードの名前
        private string navileft;

        //右の隣接ノードの名前
        private string naviright;

        //上の隣接ノードの名前
        private string naviup;

        //下の隣接ノードの名前
        private string navidown;

        //次のフォーカス名前
        private string navitabforward;

        //戻るのフォーカス名前
        private string navitabbackforward;

        //ノードの値
        private float nodevalue;

        //フォーカス無しでの入力が有効かどうか
        private bool unfocusedinput;

        private string text;

        //ノードの値
        private Vector2 position = Vector2.Zero;
        private float angle = 0f;
        private Vector2 scale = new Vector2(1f, 1f);
        private Vector2 origin = Vector2.Zero;
        private float priority = 0f;
        private bool visible = true;
        private bool enable = true;
        private float alpha = 1f;

        //ノードリスト
        private List<NodeData> nodes = new List<NodeData>();
        /// <summary>
        /// Position in the owning scene's or skin's DrawNodes, assigned by BuildDrawable and not
        /// copied by Clone.
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }
        public UIData UIData { get { return uidata; } }
        /// <summary>
        /// Set by BuildDrawable; a clone keeps the default null, so a cloned tree has no parent
        /// links until it is built again.
        /// </summary>
        public NodeData Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public NodeType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string TimeLine
        {
            get { return timeline; }
            set { timeline = value; }
        }

        public string NaviLeft
        {
            get { return navileft; }
            set { navileft = value; }
        }

        public string NaviRight
        {
            get { return naviright; }
            set { naviright = value; }
        }

        public string NaviUP
        {
            get { return naviup; }
            set { naviup = value; }
        }

        public string NaviDown
        {
            get { return navidown; }
            set { navidown = value; }
        }

        public string NaviTabForward
        {
            get { return navitabforward; }
            set { navitabforward = value; }
        }

        public string NaviTabBackForward
        {
            get { return navitabbackforward; }
            set { navitabbackforward = value; }
        }

        public float Value
        {
            get { return nodevalue; }
            set { nodevalue = value; }
        }

        public bool UnfocusedInput
        {
            get { return unfocusedinput; }
            set { unfocusedinput = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// The setter replaces the whole child list, and Clone and BuildDrawable walk whichever
        /// list is current when they run.
        /// </summary>
        public List<NodeData> Nodes
        {
            get { return nodes; }
            set { nodes = value; }
        }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public float Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        public Vector2 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Vector2 Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        public float Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        public float Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        public NodeData(UIData data)
        {
            uidata = data;
        }

        /// <summary>
        /// Two-step copy: InternalClone creates an instance of the runtime type with its subclass
        /// fields, then this method copies the fields every node has and clones each child, giving
        /// a deep copy of the subtree. Subclasses override InternalClone, not Clone, to carry their
        /// own fields. Index and Parent are not copied.
        /// </summary>
        public virtual NodeData Clone()
        {
            NodeData newnode = InternalClone();
            newnode.Type = this.Type;
            newnode.Name = this.Name;
            newnode.TimeLine = this.TimeLine;
            newnode.NaviLeft = this.NaviLeft;
            newnode.NaviRight = this.NaviRight;
            newnode.NaviUP = this.NaviUP;
            newnode.NaviDown = this.NaviDown;
            newnode.NaviTabForward = this.NaviTabForward;
            newnode.NaviTabBackForward = this.NaviTabBackForward;
            newnode.Value = this.Value;
            newnode.UnfocusedInput = this.UnfocusedInput;
            newnode.Text = this.Text;
            newnode.Position = this.Position;
            newnode.Angle = this.Angle;
            newnode.Scale = this.Scale;
            newnode.Origin = this.Origin;
            newnode.Priority = this.Priority;
            newnode.Visible = this.Visible;
            newnode.Enable = this.Enable;
            newnode.Alpha = this.Alpha;
            foreach (NodeData cnode in this.Nodes)
            {
                // Calls Clone rather than InternalClone so each child also gets its shared fields
                // and its own children copied.
                NodeData childnode = cnode.Clone();
                newnode.Nodes.Add(childnode);
            }
            return newnode;
        }

        protected virtual NodeData InternalClone()
        {
            // Base case for plain nodes: a new node on the same UIData, every other field at its
            // default until Clone fills it.
            return new NodeData(this.UIData);
        }
    }

    /// <summary>
    /// シーンの描画・制御を行う項目
    /// </summary>
    public class SceneData : NodeData
    {
        private List<NamedFrameData> namedframe = new List<NamedFrameData>();
        /// <summary>
        /// Created by BuildDrawable and null before the first call, so DrawNodes and NodeDic may
        /// only be read after building.
        /// </summary>
        private List<NodeData> drawnodes;
        private Dictionary<string, NodeData> nodedic;
        private string defaultfocus;
        private bool interrupttransitions;
        private bool ignorepresses;
        public List<NodeData> DrawNodes { get { return drawnodes; } }
        public Dictionary<string, NodeData> NodeDic { get { return nodedic; } }

        public string DefaultFocus
        {
            get { return defaultfocus; }
            set { defaultfocus = value; }
        }

        public bool InterruptTransitions
        {
            get { return interrupttransitions; }
            set { interrupttransitions = value; }
        }

        public bool IgnorePresses
        {
            get { return ignorepresses; }
            set { ignorepresses = value; }
        }

        public List<NamedFrameData> NamedFrame { get { return namedframe; } }

        public SceneData(UIData data)
            : base(data)
        {
        }

        /// <summary>
        /// Rebuilds both collections from scratch on each call, so it can run again after nodes are
        /// added, removed or renamed. The scene itself is not listed, only its descendants.
        /// </summary>
        public void BuildDrawable()
        {
            nodedic = new Dictionary<string, NodeData>();
            drawnodes = new List<NodeData>();
            BuildDrawableNode(this);
        }

        private void BuildDrawableNode(NodeData parent)
        {
            // Pre-order walk: a node is indexed before its children. Example: children A (with
            // child A1) and B give DrawNodes [A, A1, B] with Index 0, 1, 2, and Parent set to the
            // scene, A and the scene.
            foreach (NodeData node in parent.Nodes)
            {
                node.Index = drawnodes.Count;
                node.Parent = parent;
                // Two nodes with the same Name both go into DrawNodes, but NodeDic keeps the one
                // visited last; a null Name makes the dictionary throw ArgumentNullException.
                nodedic[node.Name] = node;
                drawnodes.Add(node);
                BuildDrawableNode(node);
            }
        }

        protected override NodeData InternalClone()
        {
            // DrawNodes and NodeDic are not copied, so BuildDrawable must be called on the clone
            // before it is drawn.
            SceneData newdata = new SceneData(this.UIData);
            newdata.IgnorePresses = this.IgnorePresses;
            newdata.InterruptTransitions = this.InterruptTransitions;
            newdata.DefaultFocus = this.DefaultFocus;
            // Copies list membership only; the NamedFrameData items themselves are shared with the
            // original.
            newdata.NamedFrame.AddRange(this.NamedFrame);
            return newdata;
        }
    }

    /// <summary>
    /// テクスチャ、SpriteFontの参照データとして使用される項目
    /// </summary>
    public class SkinData : NodeData
    {
        private List<NamedFrameData> namedframe = new List<NamedFrameData>();
        private List<NodeData> drawnodes;
        private Dictionary<string, NodeData> nodedic;
        public List<NodeData> DrawNodes { get { return drawnodes; } }
        public Dictionary<string, NodeData> NodeDic { get { return nodedic; } }
        public List<NamedFrameData> NamedFrame { get { return namedframe; } }

        public SkinData(UIData data)
            : base(data)
        {
        }

        /// <summary>
        /// Same flattening as SceneData.BuildDrawable, with the same pre-order indexing, parent
        /// assignment and last-wins name lookup.
        /// </summary>
        public void BuildDrawable()
        {
            nodedic = new Dictionary<string, NodeData>();
            drawnodes = new List<NodeData>();
            BuildDrawableNode(this);
        }

        private void BuildDrawableNode(NodeData parent)
        {
            foreach (NodeData node in parent.Nodes)
            {
                node.Index = drawnodes.Count;
                node.Parent = parent;
                nodedic[node.Name] = node;
                drawnodes.Add(node);
                BuildDrawableNode(node);
            }
        }

        protected override NodeData InternalClone()
        {
            // Only the base fields and children are copied by Clone; the clone starts with an
            // empty NamedFrame list and no draw collections.
            SkinData newdata = new SkinData(this.UIData);
            return newdata;
        }
    }

    /// <summary>
    /// シーンにアタッチするスキンノードの項目
    /// </summary>
    public class SkinNode : NodeData
    {
        /// <summary>
        /// Name of a SkinData in UIData.Skins; SkinsData holds the resolved object.
        /// </summary>
        private string skins;
        private string parts;

        private SkinData skinsdata = null;

        /// <summary>
        /// The name is always stored, but SkinsData changes only when the name is found in
        /// UIData.Skins at this moment. An unknown or null name leaves the previously resolved skin
        /// in place, and a skin added later is picked up only when Skins is set again.
        /// </summary>
        public string Skins
        {
            get { return skins; }
            set
            {
                skins = value;
                if (skins != null && this.UIData.Skins.ContainsKey(skins))
                {
                    SkinsData = this.UIData.Skins[skins];
                }
            }
        }

        /// <summary>
        /// Stored as a plain name and not resolved, unlike Skins.
        /// </summary>
        public string Parts
        {
            get { return parts; }
            set
            {
                parts = value;
            }
        }

        public SkinData SkinsData
        {
            get { return skinsdata; }
            set { skinsdata = value; }
        }

        public SkinNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            SkinNode newnode = new SkinNode(this.UIData);
            // Going through the Skins setter looks the skin up again in UIData.Skins rather than
            // copying the SkinsData reference.
            newnode.Skins = this.Skins;
            newnode.Parts = this.Parts;
            return newnode;
        }
    }

    /// <summary>
    /// カウンターノードの項目
    /// </summary>
    public class CounterNode : SkinNode
    {
        //表示数の桁数
        private byte digit = 2;

        //0で表示を埋めるかどうか
        private bool zero = false;

        /// <summary>
        /// A byte, so 0 to 255, defaulting to 2.
        /// </summary>
        public byte Digit
        {
            get { return digit; }
            set { digit = value; }
        }

        public bool ZeroSet
        {
            get { return zero; }
            set { zero = value; }
        }

        public CounterNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            CounterNode newnode = new CounterNode(this.UIData);
            newnode.Digit = this.Digit;
            newnode.ZeroSet = this.ZeroSet;
            // Skins is set here because this override replaces SkinNode.InternalClone instead of
            // calling it.
            newnode.Skins = this.Skins;
            return newnode;
        }
    }

    /// <summary>
    /// ナインスライスノードの項目
    /// </summary>
    public class NineGridNode : NodeData
    {
        private string parts;

        /// <summary>
        /// The four offsets are plain ints with no range check against the part's size.
        /// </summary>
        private int leftoffset;

        private int topoffset;

        private int rightoffset;

        private int bottomoffset;

        private bool nocenter;

        private PartsData partsdata = null;

        /// <summary>
        /// Same resolve-on-set rule as SkinNode.Skins: PartsData changes only when the name already
        /// exists in UIData.Parts, so the part must be registered before its name is assigned here.
        /// </summary>
        public string Parts
        {
            get { return parts; }
            set { 
                parts = value;
                if (value != null && this.UIData.Parts.ContainsKey(parts))
                {
                    this.PartsData = this.UIData.Parts[parts];
                }
            }
        }

        public int LeftOffset
        {
            get { return leftoffset; }
            set { leftoffset = value; }
        }

        public int TopOffset
        {
            get { return topoffset; }
            set { topoffset = value; }
        }

        public int RightOffset
        {
            get { return rightoffset; }
            set { rightoffset = value; }
        }

        public int BottomOffset
        {
            get { return bottomoffset; }
            set { bottomoffset = value; }
        }

        public bool NoCenter
        {
            get { return nocenter; }
            set { nocenter = value; }
        }

        public PartsData PartsData
        {
            get { return partsdata; }
            set { partsdata = value; }
        }

        public NineGridNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            NineGridNode newnode = new NineGridNode(this.UIData);
            newnode.LeftOffset = this.LeftOffset;
            newnode.RightOffset = this.RightOffset;
            newnode.TopOffset = this.TopOffset;
            newnode.BottomOffset = this.BottomOffset;
            newnode.NoCenter = this.NoCenter;
            // Parts is set through its setter, so PartsData is looked up again in UIData.Parts
            // instead of being copied.
            newnode.Parts = this.Parts;
            return newnode;
        }
    }

    /// <summary>
    /// ボタンノードの項目
    /// </summary>
    public class ButtonNode : SkinNode
    {
        private ButtonNodeType buttontype;

        private PadPressType presstype;

        private string nextScene = null;

        private bool stayvisible = false;

        public ButtonNodeType ButtonType
        {
            get { return buttontype; }
            set { buttontype = value; }
        }

        public PadPressType PressType
        {
            get { return presstype; }
            set { presstype = value; }
        }

        /// <summary>
        /// A scene name kept as a plain string; nothing here checks it against UIData.Scenes.
        /// </summary>
        public string NextScene
        {
            get { return nextScene; }
            set { nextScene = value; }
        }

        public bool StayVisible
        {
            get { return stayvisible; }
            set { stayvisible = value; }
        }

        public ButtonNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            ButtonNode newnode = new ButtonNode(this.UIData);
            newnode.ButtonType = this.ButtonType;
            newnode.PressType = this.PressType;
            newnode.NextScene = this.NextScene;
            newnode.StayVisible = this.StayVisible;
            // Skins is set here because this override replaces SkinNode.InternalClone instead of
            // calling it, so SkinsData is resolved afresh.
            newnode.Skins = this.Skins;
            return newnode;
        }
    }

    /// <summary>
    /// リストの表示領域を担当するノードの項目
    /// </summary>
    public class ListNode : NodeData
    {
        public ListNode(UIData data)
            : base(data)
        {
        }

        /// <summary>
        /// No fields beyond NodeData; the override exists so Clone returns a ListNode rather than a
        /// plain NodeData.
        /// </summary>
        protected override NodeData InternalClone()
        {
            ListNode newnode = new ListNode(this.UIData);
            return newnode;
        }
    }

    /// <summary>
    /// セレクトボックスを担当するノードの項目
    /// </summary>
    public class SelectBoxNode : NodeData
    {
        public SelectBoxNode(UIData data)
            : base(data)
        {
        }

        /// <summary>
        /// Overriding InternalClone is what makes Clone return a SelectBoxNode; there are no extra
        /// fields to copy.
        /// </summary>
        protected override NodeData InternalClone()
        {
            SelectBoxNode newnode = new SelectBoxNode(this.UIData);
            return newnode;
        }
    }

    /// <summary>
    /// プログレスバーを担当するノードの項目
    /// </summary>
    public class ProgressBarNode : SkinNode
    {
        private bool maxblink = false;
        public bool MaxBlink
        {
            get { return maxblink; }
            set { maxblink = value; }
        }
        public ProgressBarNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            ProgressBarNode newnode = new ProgressBarNode(this.UIData);
            newnode.MaxBlink = this.MaxBlink;
            // MaxBlink and Skins are copied here; the base fields and children follow in Clone.
            newnode.Skins = this.Skins;
            return newnode;
        }
    }

    /// <summary>
    /// フォーカスカーソルノードの項目
    /// </summary>
    public class CursorNode : SkinNode
    {
        private Vector2 offset = Vector2.Zero;

        public Vector2 Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public CursorNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            CursorNode newnode = new CursorNode(this.UIData);
            // Vector2 is a struct, so the offset is copied by value and the clone can change it
            // independently.
            newnode.Offset = this.Offset;
            newnode.Skins = this.Skins;
            return newnode;
        }
    }

    /// <summary>
    /// スクロールバーノードの項目
    /// </summary>
    public class ScrollBarNode : NodeData
    {
        public ScrollBarNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            ScrollBarNode newnode = new ScrollBarNode(this.UIData);
            return newnode;
        }
    }

    /// <summary>
    /// スクロール端ノードの項目
    /// </summary>
    public class ScrollEndNode : NodeData
    {
        public ScrollEndNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            ScrollEndNode newnode = new ScrollEndNode(this.UIData);
            return newnode;
        }
    }

    /// <summary>
    /// テキストノードの項目
    /// </summary>
    public class TextNode : NodeData
    {
        /// <summary>
        /// Text tint, white by default, copied by InternalClone.
        /// </summary>
        private Color color = Color.White;

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public TextNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            TextNode newnode = new TextNode(this.UIData);
            newnode.Color = this.Color;
            return newnode;
        }
    }

    /// <summary>
    /// Adds a Size and row and column arrangement values to a tinted text node; InternalClone
    /// copies all four, and the text itself is copied by Clone.
    /// </summary>
    public class LocalizedTextNode : NodeData
    {
        private Color color = Color.White;
        private Vector2 size;
        private UIRowArrangementType rowtype;
        private UIColumnArrangementType columntype;
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        public Vector2 Size
        {
            get { return size; }
            set { size = value; }
        }
        public UIRowArrangementType RowArrangement
        {
            get { return rowtype; }
            set { rowtype = value; }
        }
        public UIColumnArrangementType ColumnArrangement
        {
            get { return columntype; }
            set { columntype = value; }
        }
        public LocalizedTextNode(UIData data)
            : base(data)
        {
        }

        protected override NodeData InternalClone()
        {
            LocalizedTextNode newnode = new LocalizedTextNode(this.UIData);
            newnode.Color = this.Color;
            newnode.Size = this.Size;
            newnode.RowArrangement = this.RowArrangement;
            newnode.ColumnArrangement = this.ColumnArrangement;
            return newnode;
        }
    }
}
