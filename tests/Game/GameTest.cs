/*
 * Test base that builds GameMain as Program does and runs it one Tick at a time. Console output
 * goes into a StringWriter that stands for the screen; frames in it are split by "----". Before
 * the game exists, the constructor points XNA_STORAGE_PATH at a fresh temporary folder, clears
 * signed-in gamers, sets trial mode and resets the pads. Tests steer the game with
 * GamePad.SetState and read the last frame through Screen. Dispose waits for the game's loading
 * thread, restores the console and deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Octagon.Tests.Game
{
    /// <summary>
    /// GameMain を Program と同じように作り、フレームを進め、パッドを押し、画面 (標準出力) を読むテストの土台
    /// </summary>
    public class GameTest : IDisposable
    {
        protected GameMain Game;
        /// <summary>
        /// Unique per test instance, so no test reads another test's saves.
        /// </summary>
        protected string StorageFolder = Path.Combine(Path.GetTempPath(), "octagon-test-" + Guid.NewGuid());
        StringWriter output = new StringWriter();
        /// <summary>
        /// The real console, kept so Dispose can restore it.
        /// </summary>
        TextWriter console = Console.Out;
        /// <summary>
        /// Becomes false once Tick returns false; Frames and Until then stop advancing.
        /// </summary>
        bool running = true;

        public GameTest()
        {
            // The storage stub reads this variable each time a container is opened, so every save
            // of this game goes into StorageFolder.
            Environment.SetEnvironmentVariable("XNA_STORAGE_PATH", StorageFolder);
            Gamer.SignedInGamers.Clear();
            Guide.SimulateTrialMode = true;
            // A default GamePadState is a pad that is not connected (the local lobby test unplugs
            // pad two this way). All four pads start disconnected, then Release connects pads one
            // and two with nothing pressed.
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                GamePad.SetState(index, new GamePadState());
            }
            Release(PlayerIndex.One);
            Release(PlayerIndex.Two);
            // Redirected before GameMain is created, so its first output is captured too.
            Console.SetOut(output);
            Game = new GameMain();
        }

        /// <summary>最後に画面に出たテキスト</summary>
        protected string Screen
        {
            get
            {
                // Returns the text after the last "----". For example, "----A----B" gives "B"; it
                // is empty until a first frame is printed.
                string text = output.ToString();
                int frame = text.LastIndexOf("----");
                return frame < 0 ? "" : text.Substring(frame + 4);
            }
        }

        protected string Output { get { return output.ToString(); } }

        protected bool IsRunning { get { return running; } }

        protected void Frames(int count)
        {
            for (int i = 0; i < count && running; i++)
            {
                running = Game.Tick();
            }
        }

        /// <summary>条件が成り立つまでフレームを進める (読み込みスレッドを待ちながら、上限あり)</summary>
        protected bool Until(Func<bool> condition, int maxFrames = 1200)
        {
            // Checks before each frame and sleeps 1 ms so the loading thread can progress. The
            // final check after the loop covers the last frame. The result is false if the game
            // stopped or maxFrames ran out first.
            for (int i = 0; i < maxFrames && running; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frames(1);
                Thread.Sleep(1);
            }
            return condition();
        }

        protected bool UntilShown(string text, int maxFrames = 1200)
        {
            return Until(() => Screen.Contains(text), maxFrames);
        }

        protected void Release(PlayerIndex index)
        {
            // A connected pad with sticks and triggers at zero and no button held.
            GamePad.SetState(index, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
        }

        /// <summary>ボタンを押して離し、ボタンのアニメーションが終わるまで進める</summary>
        protected void Press(Buttons button, PlayerIndex index = PlayerIndex.One)
        {
            // The button is held for two frames, then released for thirty.
            GamePad.SetState(index, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button));
            Frames(2);
            Release(index);
            Frames(30);
        }

        /// <summary>メニューの項目にフォーカスを動かして A で押す</summary>
        protected void Choose(string item)
        {
            Frames(2);
            // Moves down at most 8 times, looking for the focus marker ">  " before the item; the
            // Assert then fails with the full output if it was not reached.
            for (int i = 0; i < 8 && !Screen.Contains(">  " + item); i++)
            {
                Press(Buttons.DPadDown);
            }
            Assert.True(Screen.Contains(">  " + item), Output);
            Press(Buttons.A);
        }

        public virtual void Dispose()
        {
            // 次のテストの GameMain に触れないよう、場面を読み込み中のスレッドを待つ
            Thread loading = (Thread)typeof(GameMain).GetField("LoadThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            if (loading != null)
            {
                loading.Join(10000);
            }
            Console.SetOut(console);
            if (Directory.Exists(StorageFolder))
            {
                // Deletes recursively, taking the save files with it.
                Directory.Delete(StorageFolder, true);
            }
        }
    }
}
