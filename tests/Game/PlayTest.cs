/*
 * Base for tests of a game in play. It reaches the menu or starts a single game, holds the stage
 * script, lists the active characters of a type, places an enemy, and holds pad one's buttons.
 * Characters are listed by walking CharaManager's linked list through the private Next field. The
 * constructor disposes any GameTask.Instance left from an earlier test before this test's game
 * runs.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Character;
using Octagon.PlayGame;
using Xunit;

namespace Octagon.Tests.Game
{
    /// <summary>
    /// プレイ中のゲームを扱うテストの土台: 一人プレイを始め、キャラクターを並べ、パッドを操作する
    /// </summary>
    public class PlayTest : GameTest
    {
        /// <summary>
        /// Read once by reflection and kept, because Objects reads it for every node.
        /// </summary>
        static FieldInfo next = typeof(CharacterObject).GetField("Next", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// GameTask.Instance is static, so it is null until a game starts and can outlive a test.
        /// </summary>
        protected GameTask Task { get { return GameTask.Instance; } }

        public PlayTest()
        {
            // 前のテストのゲームタスクが残っていたら片付ける
            if (GameTask.Instance != null)
            {
                GameTask.Instance.Dispose();
            }
        }

        protected void ToMainMenu(bool paid)
        {
            // Set before the title is awaited, so the menu reached afterwards is the paid or trial
            // one.
            Guide.SimulateTrialMode = !paid;
            Assert.True(UntilShown("Press Start"));
            Press(Buttons.Start);
            Assert.True(UntilShown("Single Player"), Output);
        }

        /// <summary>一人プレイを始め、プレイヤーが出るまで進める</summary>
        protected void StartSinglePlay(bool paid)
        {
            ToMainMenu(paid);
            Choose("Single Player");
            Assert.True(Until(() => GameTask.Instance != null && GameTask.Instance.isStart, 3000));
        }

        /// <summary>スクリプトを止めて、テストが並べるキャラクターだけにする</summary>
        protected void HoldScript()
        {
            // Goes through Task, so call it only after the game has started.
            Task.StageManager.SetWait(true, -2);
        }

        protected List<CharacterObject> Objects(CharacterType type)
        {
            return Objects(Task.CharaManager.ActiveObjectTop, type);
        }

        /// <summary>ネットワークの相手のキャラクターの写し</summary>
        protected List<CharacterObject> RemoteObjects(CharacterType type)
        {
            return Objects(Task.CharaManager.RemotoObjectTop, type);
        }

        static List<CharacterObject> Objects(CharacterObject top, CharacterType type)
        {
            var list = new List<CharacterObject>();
            // Follows Next from the top until null, keeping only active objects of the given type.
            for (var o = top; o != null; o = (CharacterObject)next.GetValue(o))
            {
                if (o.State.type == type && o.IsActive)
                {
                    list.Add(o);
                }
            }
            return list;
        }

        protected CharacterObject Enemy(CharcterColor color, float x, float z)
        {
            var state = new CharacterState();
            state.type = CharacterType.Enemy;
            state.detailes = CharacterDetailesType.Enemy_s1;
            state.Position = new Vector3(x, 10, z);
            state.Scale = 1;
            state.color = color;
            // Generate gives null when no character slot is free; two frames follow so the enemy
            // can enter the game.
            CharacterObject enemy = Task.CharaManager.Generate(ref state);
            Frames(2);
            return enemy;
        }

        protected static bool IsDestroyed(CharacterObject o)
        {
            // Counts an object as destroyed either when it is no longer active or while it is
            // still in its Destroy state.
            return !o.IsActive || o.State.State == CharacterStateType.Destroy;
        }

        protected void Hold(Buttons button, int frames, float rightTrigger = 0)
        {
            // Only pad one is held, for exactly the given frames. Unlike Press, no frames follow
            // the release.
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, rightTrigger, button));
            Frames(frames);
            Release(PlayerIndex.One);
        }
    }
}
