/*
 * Plain data holder grouping a combo gauge's blank flag, shot controller, UI scene, value node and
 * named return frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OctagonLibrary;
using OctagonLibrary.UI;
using OctagonLibrary.SpriteAnimation;
namespace Octagon.PlayGame
{
    public class ComboGauge
    {
        public bool isBlank;
        public ShotControler controler;
        public UISceneAdapter ComboUI;
        public UINodeAdapter Value;
        public NamedFrameData ReturnFrame;
    }
}
