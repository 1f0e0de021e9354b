/*
 * Pause task that stores the GameScene it was created for and exposes it through GameScene. Its
 * Update and Draw bodies are empty, so on its own it handles no input and draws nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Input;

namespace Octagon.PlayGame
{
    public class PausemenuTask : OctagonLibrary.Task
    {
        GameScene parentScene;

        public GameScene GameScene { get { return parentScene; } }

        public PausemenuTask(GameScene parentScene)
            : base()
        {
            this.parentScene = parentScene;
        }

        #region Update and Draw


        public override void Update(GameTime gameTime)
        {

        }

        public override void Draw(GameTime gameTime)
        {
        }
        #endregion
    }
}
