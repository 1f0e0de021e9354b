/*
 * These tests drive the UI library through a UIManager on a 1280x720 GraphicsDevice. The
 * constructor loads UI/Menu with its text list, adds the Menu scene and runs one update, so each
 * test starts with the scene ready and focus on Start. Press sends one press as a down frame
 * followed by an up frame. Animated and Probe build nodes by hand to check timelines and draw
 * colours. Other tests build skins, counters, clones and a second scene directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Text;
using OctagonLibrary.UI;
using Xunit;

namespace Octagon.Tests.Library
{
    public class UITests
    {
        UIManager manager = new UIManager(new GraphicsDevice(1280, 720));
        UISceneAdapter menu;

        /// <summary>
        /// Makes the protected DrawColor readable from the tests.
        /// </summary>
        class Probe : UINodeAdapter
        {
            public Probe(NodeData node)
                : base(node)
            {
            }

            public Color Drawn
            {
                get { return DrawColor; }
            }
        }

        public UITests()
        {
            var content = LibraryTest.Content();
            UIData uidata = content.Load<UIData>("UI/Menu");
            uidata.TextList = content.Load<LocalizedTextDictionary>("Text/Textlist");
            menu = new UISceneAdapter(uidata.Scenes["Menu"]);
            // Releases pad One before the first update, so a state left by another test is not
            // taken as a press.
            LibraryTest.Pad(PlayerIndex.One);
            manager.AddTask(menu);
            manager.Update(LibraryTest.Frame());
        }

        void Press(Buttons button)
        {
            LibraryTest.Pad(PlayerIndex.One, button);
            // One update with the button down and one with it up, so the trigger sees a single
            // press.
            manager.Update(LibraryTest.Frame());
            LibraryTest.Pad(PlayerIndex.One);
            manager.Update(LibraryTest.Frame());
        }

        [Fact]
        public void TheFocusMovesWithThePadAndANavigationButtonChangesToItsNextScene()
        {
            Assert.Equal("Start", menu.Focus.NodeData.Name);
            Press(Buttons.DPadDown);
            Assert.Equal("Exit", menu.Focus.NodeData.Name);
            Press(Buttons.DPadUp);
            Press(Buttons.A);

            // Pushing Start moves the scene on, so the menu scene turns itself off.
            Assert.False(menu.IsEnable);
            Assert.True(((UIButtonNodeAdapter)menu.Adapters["Start"]).IsPush);
        }

        [Fact]
        public void LeftAndRightGoToTheLeftAndRightNeighbours()
        {
            Press(Buttons.DPadLeft);
            Assert.Equal("Options", menu.Focus.NodeData.Name);
            Press(Buttons.DPadRight);
            Assert.Equal("Start", menu.Focus.NodeData.Name);
        }

        [Fact]
        public void TheFocusSkipsADisabledNodeAlongTheSameDirection()
        {
            menu.Adapters["Options"].Enable = false;
            // Options is disabled, so moving Right onto it goes on in the same direction and lands
            // on Start.
            menu.ChangeFocus("Options", UINaviType.Right);
            Assert.Equal("Start", menu.Focus.NodeData.Name);

            // Start and Options now point to each other, and Start is disabled too.
            menu.Adapters["Options"].NodeData.NaviLeft = "Start";
            menu.Adapters["Start"].Enable = false;
            // Runs on a background thread so that, if ChangeFocus never returns, the Join below
            // times out after one second and the thread does not keep the process alive.
            var change = new System.Threading.Thread(() => menu.ChangeFocus("Start", UINaviType.Left));
            change.IsBackground = true;
            change.Start();
            Assert.True(change.Join(1000));
        }

        [Fact]
        public void ADisabledButtonHandsOnTheFocusAndIsNotPushed()
        {
            var start = (UIButtonNodeAdapter)menu.Adapters["Start"];
            start.Enable = false;
            // A on a disabled Start passes the focus on to Exit.
            Press(Buttons.A);

            Assert.Equal("Exit", menu.Focus.NodeData.Name);
            Assert.False(start.IsPush);
        }

        /// <summary>キーフレームのタイムラインで動くノードを menu に置く</summary>
        Probe Animated(params KeyFrameData[] keys)
        {
            // The timeline is added to the menu's own UIData so that the node can find it by the
            // name "Test".
            UIData uidata = menu.NodeData.UIData;
            var timeline = new TimeLineData();
            timeline.Name = "Test";
            timeline.KeyFrames.AddRange(keys);
            uidata.AddTimeLineData(timeline);
            var data = new NodeData(uidata);
            data.TimeLine = "Test";
            var node = new Probe(data);
            // Giving the node a Root is what gives it a scene timer to read its keys by.
            node.Root = menu;
            return node;
        }

        [Fact]
        public void AnAlphaKeyKeepsTheTintAndTheFadeReachesTheChildren()
        {
            var key = new KeyFrameData();
            key.Alpha = 0.5f;
            Probe parent = Animated(key);
            parent.Color = new Color(255, 0, 0);
            var child = new Probe(new NodeData(menu.NodeData.UIData));
            child.Parent = parent;
            // The parent is updated first, so the child can take the parent's fade.
            parent.Update(LibraryTest.Frame());
            child.Update(LibraryTest.Frame());

            // Half of 255 is 127.5, and the colour keeps 127. The red tint stays, and only the
            // alpha changes.
            Assert.Equal(new Color(255, 0, 0, 127), parent.Drawn);
            Assert.Equal(new Color(255, 0, 0, 127), child.Drawn);
        }

        [Fact]
        public void ALinearKeyHandsTheSceneToTheNextKeysEnableNearItsEnd()
        {
            var closed = new KeyFrameData();
            // The first key turns the scene off, and the key at 100 leaves Enable at its default.
            closed.InterpolationType = InterpolationType.Liner;
            closed.Enable = false;
            var opened = new KeyFrameData();
            opened.InterpolationType = InterpolationType.Liner;
            opened.Time = 100;
            Probe node = Animated(closed, opened);
            // At 95, near the end of the linear step, the scene must already have the second key's
            // Enable.
            menu.Timer = 95;
            node.Update(LibraryTest.Frame());

            Assert.True(menu.IsEnable);
        }

        [Fact]
        public void ACounterTooBigForItsDigitsIsStillDrawn()
        {
            UIData uidata = menu.NodeData.UIData;
            var number = new SkinData(uidata);
            number.Name = "Number";
            // Builds a Number skin with one image for each digit from 0 to 9.
            for (int i = 0; i < 10; i++)
            {
                var digit = new ImageNode(uidata);
                digit.Name = i.ToString();
                digit.Parts = "button";
                number.Nodes.Add(digit);
            }
            uidata.AddSkinData(number);
            var data = new CounterNode(uidata);
            data.Skins = "Number";
            var counter = new UICounterNodeAdapter(data);
            // 100 has three digits. The test passes if the Draw below completes without throwing.
            counter.Value = 100;

            counter.Draw(LibraryTest.Frame(), new SpriteBatch(new GraphicsDevice(1280, 720)));
        }

        [Fact]
        public void AClonedSceneKeepsItsNamedFramesAndItsButtonsAndCountersTheirSkin()
        {
            UIData uidata = LibraryTest.Content().Load<UIData>("UI/Menu");
            SceneData scene = uidata.Scenes["Menu"];
            var frame = new NamedFrameData();
            frame.Name = "TransTo";
            scene.NamedFrame.Add(frame);

            var clone = (SceneData)scene.Clone();
            // The clone holds the same NamedFrameData instance, not a copy.
            Assert.Same(frame, clone.NamedFrame[0]);
            // The clone's button still refers to the same skin object in the UIData.
            Assert.Same(uidata.Skins["ButtonSkin"], ((ButtonNode)clone.Nodes[0]).SkinsData);
            var counter = new CounterNode(uidata);
            counter.Skins = "ButtonSkin";
            Assert.Same(uidata.Skins["ButtonSkin"], ((CounterNode)counter.Clone()).SkinsData);
        }

        [Fact]
        public void ListsScrollsAndPicturesWithoutPartsAreBuiltUpdatedAndDrawnAndKeepTheirValues()
        {
            var next = new UISceneAdapter(menu.NodeData.UIData.Scenes["Next"]);
            manager.AddTask(next);
            // Two updates come before the draw, so the scene is built and has run once.
            manager.Update(LibraryTest.Frame());
            manager.Update(LibraryTest.Frame());
            manager.Draw(LibraryTest.Frame());

            // Adapters are keyed by node name, in the scene's order.
            Assert.Equal(new[] { "List", "SelectBox", "ScrollBar", "ScrollEnd", "Picture", "Frame" }, next.Adapters.Keys);
            Assert.Null(((UIImageNodeAdapter)next.Adapters["Picture"]).PartsData);
            // The list starts with a value of 5, and a value set by hand survives the next update.
            Assert.Equal(5, next.Adapters["List"].Value);
            next.Adapters["List"].Value = 7;
            manager.Update(LibraryTest.Frame());
            Assert.Equal(7, next.Adapters["List"].Value);
        }

        [Fact]
        public void ALocalizedTextNodeWhoseIdIsMissingTellsTheId()
        {
            var content = LibraryTest.Content();
            UIData uidata = content.Load<UIData>("UI/Menu");
            uidata.TextList = content.Load<LocalizedTextDictionary>("Text/Textlist");
            // Points the button skin's text at an ID that is not in the text list.
            uidata.Skins["ButtonSkin"].Nodes[0].Text = "nothing";

            // Building the scene throws, and the message names the missing ID.
            var error = Assert.Throws<System.InvalidOperationException>(() => new UISceneAdapter(uidata.Scenes["Menu"]));
            Assert.Contains("nothing", error.Message);
        }
    }
}
