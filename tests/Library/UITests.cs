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

        public UITests()
        {
            var content = LibraryTest.Content();
            UIData uidata = content.Load<UIData>("UI/Menu");
            uidata.TextList = content.Load<LocalizedTextDictionary>("Text/Textlist");
            menu = new UISceneAdapter(uidata.Scenes["Menu"]);
            LibraryTest.Pad(PlayerIndex.One);
            manager.AddTask(menu);
            manager.Update(LibraryTest.Frame());
        }

        void Press(Buttons button)
        {
            LibraryTest.Pad(PlayerIndex.One, button);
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
            menu.ChangeFocus("Options", UINaviType.Right);
            Assert.Equal("Start", menu.Focus.NodeData.Name);
        }

        [Fact]
        public void ALocalizedTextNodeWhoseIdIsMissingTellsTheId()
        {
            var content = LibraryTest.Content();
            UIData uidata = content.Load<UIData>("UI/Menu");
            uidata.TextList = content.Load<LocalizedTextDictionary>("Text/Textlist");
            uidata.Skins["ButtonSkin"].Nodes[0].Text = "nothing";

            var error = Assert.Throws<System.InvalidOperationException>(() => new UISceneAdapter(uidata.Scenes["Menu"]));
            Assert.Contains("nothing", error.Message);
        }
    }
}
