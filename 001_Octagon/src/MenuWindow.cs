/*
 * Declares a menu screen window that adds no behaviour of its own: construction, Update and Draw
 * each pass straight to the Window base class, so all per-frame logic and rendering come from
 * there.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;
using OctagonLibrary.UI;

namespace Octagon
{
    /// <summary>
    /// 画面
    /// </summary>
    public class MenuWindow : Window
    {
        public MenuWindow()
            : base()
        {
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
