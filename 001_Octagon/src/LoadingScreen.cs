/*
 * Shows a loading scene on a black screen through a UI manager. The constructor loads a font and
 * UI data from content, attaches the game's localized text, and builds two scene adapters from the
 * scenes named "Loading" and "LoadingMulti". Reset then clears the manager and adds just one of
 * them, chosen by the viewTipes game option. Update and Draw forward each frame to the manager,
 * and Destroy disposes both adapters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using OctagonLibrary.UI;

namespace Octagon
{
    public class LoadingScreen : OctagonLibrary.Task
    {
        #region " Variable Definitions "
        UIData uidata;
        UIManager uimanager;
        UISceneAdapter LoadScene;
        UISceneAdapter LoadSceneMulti;

        SpriteFont font;
        #endregion

        #region " Constructor "
        public LoadingScreen()
        {
            font = GameMain.Instance.Content.Load<SpriteFont>("UIGothic");
            uidata = GameMain.Instance.Content.Load<UIData>("UI/Loding");
            uidata.Font = font;
            uidata.TextList = GameMain.Instance.LocalizedText;

            uimanager = new UIManager(GameMain.Instance.GraphicsDevice);

            LoadScene = new UISceneAdapter(uidata.Scenes["Loading"]);
            LoadSceneMulti = new UISceneAdapter(uidata.Scenes["LoadingMulti"]);

            uimanager.AddTask(LoadScene);

            Reset();
        }
        #endregion

        #region " Public Method "
        public void Destroy()
        {
            if (LoadScene != null)
                LoadScene.Dispose();

            if (LoadSceneMulti != null)
                LoadSceneMulti.Dispose();
        }

        public void Reset()
        {
            // Clearing first means only the scene chosen below runs, which replaces the scene the
            // constructor added just before calling Reset.
            uimanager.Clear();

            GameMain main = GameMain.Instance;

            // When viewTipes is set the "LoadingMulti" scene is shown; otherwise the plain
            // "Loading" scene is.
            if (main.GameOption.viewTipes)
            {
                uimanager.AddTask(LoadSceneMulti);
            }
            else
            {
                uimanager.AddTask(LoadScene);
            }
        }
        #endregion

        #region " Override Method "
        public override void Update(GameTime gameTime)
        {
            uimanager.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            GameMain.Instance.GraphicsDevice.Clear(Color.Black);

           uimanager.Draw(gameTime);
        }
        #endregion
    }
}
