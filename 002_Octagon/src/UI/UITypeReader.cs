/*
 * Reads a UI description from the content stream into a new UIData. The stream is read in one
 * fixed order: named textures, assets, parts, timelines, skins and then scenes. Each section
 * starts with a count, and any change to that order breaks reading. Skins, scenes and nodes share
 * StateReader, and node trees are read by recursion. The data and TextureDic fields hold state
 * while one Read runs and are reset at the start of each call.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace OctagonLibrary.UI
{
    public class UITypeReader : ContentTypeReader<UIData>
    {
        /// <summary>
        /// The object being filled by the current Read; the section readers add to it.
        /// </summary>
        private UIData data = null;
        /// <summary>
        /// Name-to-texture map used by AssetReader to attach textures to assets.
        /// </summary>
        private Dictionary<string, Texture2D> TextureDic = new Dictionary<string, Texture2D>();

        protected override UIData Read(ContentReader input, UIData existingInstance)
        {
            // Clears what the previous Read left, so textures from an earlier asset are not
            // reused; a name that repeats within one stream makes TextureDic.Add throw.
            data = null;
            TextureDic.Clear();

            // A count, then that many name and texture pairs.
            int count = input.ReadObject<int>();
            for (int i = 0; i < count; i++)
            {
                string name = input.ReadObject<string>();
                Texture2D tex = (Texture2D)input.ReadObject<Texture>();
                TextureDic.Add(name, tex);
            }

            data = new UIData();
            // Each reader takes the next section of the stream, so this call order is required.
            AssetReader(input);
            PartsReader(input);
            TimeLineReader(input);
            SkinReader(input);
            SceneReader(input);

            return data;
        }

        private void AssetReader(ContentReader input)
        {
            int count = input.ReadObject<int>();
            for (int i = 0; i < count; i++)
            {
                Filedata fdata = new Filedata();
                fdata.AssetName = input.ReadObject<string>();
                // An asset whose name has no texture entry is kept with its Texture left unset.
                if (TextureDic.ContainsKey(fdata.AssetName) == true)
                {
                    fdata.Texture = TextureDic[fdata.AssetName];
                }
                data.AddFileData(fdata);
            }
        }

        private void PartsReader(ContentReader input)
        {
            int count = input.ReadObject<int>();
            for (int i = 0; i < count; i++)
            {
                // Each part entry holds its name, file name and cut rectangle, in that order.
                PartsData pdata = new PartsData(data);
                pdata.Name = input.ReadObject<string>();
                pdata.File = input.ReadObject<string>();
                pdata.CutRectangle = input.ReadObject<Microsoft.Xna.Framework.Rectangle>();
            }
        }

        private void TimeLineReader(ContentReader input)
        {
            int count = input.ReadObject<int>();
            for (int i = 0; i < count; i++)
            {
                TimeLineData timeline = new TimeLineData();
                timeline.Name = input.ReadObject<string>();
                // A timeline holds its name, its loop flag and its keyframes, and is stored under
                // its name.
                timeline.IsLoop = input.ReadObject<bool>();
                KeyFrameReader(input, timeline);
                data.TimeLines.Add(timeline.Name, timeline);
            }
        }

        /// <summary>
        /// Each keyframe has its time and interpolation type, then ten optional values in the order
        /// Priority, Origin, Visible, Enable, Position, Rectangle, Angle, Scale, Alpha, Color. Each
        /// optional value comes after a bool flag, and is present only when that flag is true; when
        /// the Priority flag is false, the next item read is the Origin flag.
        /// </summary>
        private void KeyFrameReader(ContentReader input, TimeLineData timeline)
        {
            int count = input.ReadObject<int>();
            for (int i = 0; i < count; i++)
            {
                KeyFrameData keyframe = new KeyFrameData();
                keyframe.Time = input.ReadObject<int>();
                keyframe.InterpolationType = input.ReadObject<InterpolationType>();
                bool has_value;

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Priority = input.ReadObject<float>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Origin = input.ReadObject<Microsoft.Xna.Framework.Vector2>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Visible = input.ReadObject<bool>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Enable = input.ReadObject<bool>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Position = input.ReadObject<Microsoft.Xna.Framework.Vector2>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Rectangle = input.ReadObject<Microsoft.Xna.Framework.Rectangle>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Angle = input.ReadObject<float>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Scale = input.ReadObject<Microsoft.Xna.Framework.Vector2>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Alpha = input.ReadObject<float>();
                }

                has_value = input.ReadObject<bool>();
                if (has_value == true)
                {
                    keyframe.Color = input.ReadObject<Color>();
                }

                timeline.KeyFrames.Add(keyframe);
            }
        }

        /// <summary>
        /// A skin holds its name, its named frames, its state and then its child node tree.
        /// </summary>
        private void SkinReader(ContentReader input)
        {
            int count = input.ReadObject<int>();
            for (int i = 0; i < count; i++)
            {
                SkinData skin = new SkinData(data);
                skin.Name = input.ReadObject<string>();

                int nframe_count = input.ReadObject<int>();
                for (int j = 0; j < nframe_count; j++)
                {
                    // Each named frame holds its name, frame number, command and jump target, in
                    // that order; scenes use the same layout.
                    NamedFrameData nframe = new NamedFrameData();
                    nframe.Name = input.ReadObject<string>();
                    nframe.Frame = input.ReadObject<int>();
                    nframe.Command = input.ReadObject<NamedFrameType>();
                    nframe.JumpFrame = input.ReadObject<string>();
                    skin.NamedFrame.Add(nframe);
                }

                // The state comes before the child nodes in the stream, so StateReader must run
                // before NodeReader.
                StateReader(input, skin);
                data.Skins.Add(skin.Name, skin);
                NodeReader(input, skin);
            }
        }

        /// <summary>
        /// Like a skin, but with default focus, ignore-presses and interrupt-transitions fields
        /// before the named frames.
        /// </summary>
        private void SceneReader(ContentReader input)
        {
            int count = input.ReadObject<int>();
            for (int i = 0; i < count; i++)
            {
                SceneData scene = new SceneData(data);
                scene.Name = input.ReadObject<string>();
                scene.DefaultFocus = input.ReadObject<string>();
                scene.IgnorePresses = input.ReadObject<bool>();
                scene.InterruptTransitions = input.ReadObject<bool>();
                int nframe_count = input.ReadObject<int>();
                for (int j = 0; j < nframe_count; j++)
                {
                    NamedFrameData nframe = new NamedFrameData();
                    nframe.Name = input.ReadObject<string>();
                    nframe.Frame = input.ReadObject<int>();
                    nframe.Command = input.ReadObject<NamedFrameType>();
                    nframe.JumpFrame = input.ReadObject<string>();
                    scene.NamedFrame.Add(nframe);
                }

                StateReader(input, scene);
                data.Scenes.Add(scene.Name, scene);
                NodeReader(input, scene);
            }

        }

        /// <summary>
        /// Reads count nodes under parent. Each node holds its name and type, then the fields for
        /// its type, then the shared state, then its own children through a recursive call. Reading
        /// depth follows the depth of the tree.
        /// </summary>
        private void NodeReader(ContentReader input, NodeData parent)
        {
            int count = input.ReadObject<int>();
            for (int i = 0; i < count; i++)
            {
                NodeData node = null;
                string name = input.ReadObject<string>();
                NodeType type = input.ReadObject<NodeType>();
                switch (type)
                {
                    case NodeType.Counter:
                        CounterNode counter_node = new CounterNode(data);
                        counter_node.Digit = input.ReadObject<byte>();
                        counter_node.ZeroSet = input.ReadObject<bool>();
                        counter_node.Skins = input.ReadObject<string>();
                        node = counter_node;
                        break;
                    case NodeType.Image:
                        ImageNode image_node = new ImageNode(data);
                        image_node.Parts = input.ReadObject<string>();
                        image_node.Fill = input.ReadObject<ImgeFillType>();
                        image_node.FlipHorizontally = input.ReadObject<bool>();
                        image_node.FlipVertically = input.ReadObject<bool>();
                        image_node.Rectangle = input.ReadObject<Microsoft.Xna.Framework.Rectangle>();
                        node = image_node;
                        break;
                    case NodeType.ImagePresenter:
                        ImagePresenterNode image_presenter_node = new ImagePresenterNode(data);
                        image_presenter_node.Fill = input.ReadObject<ImgeFillType>();
                        image_presenter_node.FlipHorizontally = input.ReadObject<bool>();
                        image_presenter_node.FlipVertically = input.ReadObject<bool>();
                        node = image_presenter_node;
                        break;
                    case NodeType.Text:
                        TextNode text_node = new TextNode(data);
                        text_node.Color = input.ReadObject<Microsoft.Xna.Framework.Graphics.Color>();
                        node = text_node;
                        break;
                    case NodeType.LocalizedText:
                        LocalizedTextNode localizedtext_node = new LocalizedTextNode(data);
                        localizedtext_node.Color = input.ReadObject<Microsoft.Xna.Framework.Graphics.Color>();
                        localizedtext_node.Size = input.ReadObject<Microsoft.Xna.Framework.Vector2>();
                        localizedtext_node.RowArrangement = input.ReadObject<UIRowArrangementType>();
                        localizedtext_node.ColumnArrangement = input.ReadObject<UIColumnArrangementType>();
                        node = localizedtext_node;
                        break;

                    case NodeType.Skin:
                        SkinNode skin_node = new SkinNode(data);
                        skin_node.Skins = input.ReadObject<string>();
                        skin_node.Parts = input.ReadObject<string>();
                        node = skin_node;
                        break;
                    case NodeType.NineGrid:
                        NineGridNode nainegrid_node = new NineGridNode(data);
                        nainegrid_node.Parts = input.ReadObject<string>();
                        nainegrid_node.LeftOffset = input.ReadObject<int>();
                        nainegrid_node.RightOffset = input.ReadObject<int>();
                        nainegrid_node.TopOffset = input.ReadObject<int>();
                        nainegrid_node.BottomOffset = input.ReadObject<int>();
                        nainegrid_node.NoCenter = input.ReadObject<bool>();
                        node = nainegrid_node;
                        break;
                    case NodeType.Button:
                        ButtonNode button_node = new ButtonNode(data);
                        button_node.ButtonType = input.ReadObject<ButtonNodeType>();
                        button_node.StayVisible = input.ReadObject<bool>();
                        button_node.PressType = input.ReadObject<PadPressType>();
                        button_node.NextScene = input.ReadObject<string>();
                        button_node.Skins = input.ReadObject<string>();
                        button_node.Parts = input.ReadObject<string>();
                        node = button_node;
                        break;
                    // List, SelectBox, ScrollBar and ScrollEnd nodes have no fields of their own
                    // in the stream.
                    case NodeType.List:
                        ListNode list_node = new ListNode(data);
                        node = list_node;
                        break;
                    case NodeType.SelectBox:
                        SelectBoxNode selectbox_node = new SelectBoxNode(data);
                        node = selectbox_node;
                        break;
                    case NodeType.ProgressBar:
                        ProgressBarNode progressbar_node = new ProgressBarNode(data);
                        progressbar_node.MaxBlink = input.ReadObject<bool>();
                        progressbar_node.Skins = input.ReadObject<string>();
                        node = progressbar_node;
                        break;
                    case NodeType.Cursor:
                        CursorNode cursor_node = new CursorNode(data);
                        cursor_node.Offset = input.ReadObject<Microsoft.Xna.Framework.Vector2>();
                        cursor_node.Skins = input.ReadObject<string>();
                        node = cursor_node;
                        break;

                    case NodeType.ScrollBar:
                        ScrollBarNode scroll_node = new ScrollBarNode(data);
                        node = scroll_node;
                        break;
                    case NodeType.ScrollEnd:
                        ScrollEndNode scroll_end_node = new ScrollEndNode(data);
                        node = scroll_end_node;
                        break;
                    // Any other type becomes a plain NodeData with no extra fields read.
                    default:
                        node = new NodeData(data);
                        break;
                }
                // Set after the switch so every case, including the default, gets the name and the
                // type value read from the stream.
                node.Name = name;
                node.Type = type;
                StateReader(input, node);
                NodeReader(input, node);
                // A node is attached only after its whole subtree has been read.
                parent.Nodes.Add(node);
            }
        }

        /// <summary>
        /// Reads the 18 common values in fixed order with no presence flags; skins, scenes and
        /// nodes all pass through here, so all of them must carry every value.
        /// </summary>
        private void StateReader(ContentReader input, NodeData node)
        {
            node.Value = input.ReadObject<float>();
            node.Text = input.ReadObject<string>();
            node.UnfocusedInput = input.ReadObject<bool>();
            node.Position = input.ReadObject<Microsoft.Xna.Framework.Vector2>();
            node.Angle = input.ReadObject<float>();
            node.Scale = input.ReadObject<Microsoft.Xna.Framework.Vector2>();
            node.Origin = input.ReadObject<Microsoft.Xna.Framework.Vector2>();
            node.Priority = input.ReadObject<float>();
            node.Visible = input.ReadObject<bool>();
            node.Enable = input.ReadObject<bool>();
            node.Alpha = input.ReadObject<float>();
            node.NaviLeft = input.ReadObject<string>();
            node.NaviRight = input.ReadObject<string>();
            node.NaviUP = input.ReadObject<string>();
            node.NaviDown = input.ReadObject<string>();
            node.NaviTabForward = input.ReadObject<string>();
            node.NaviTabBackForward = input.ReadObject<string>();
            node.TimeLine = input.ReadObject<string>();
        }

    }
}
