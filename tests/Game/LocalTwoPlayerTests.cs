/*
 * Tests of two players on one machine. They reach the local lobby through the menus, join pad two
 * with Start, and start with the lobby item the test names call Redy. In the game they check that
 * each pad moves only its own player, that both players' shots use the one Task.Shield, and that
 * the camera follows the players' midpoint. They also cover what happens when one player goes
 * down, and what comes after a cleared stage.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Character;
using Octagon.PlayGame;
using Xunit;

namespace Octagon.Tests.Game
{
    public class LocalTwoPlayerTests : PlayTest
    {
        void ToLocalLobby()
        {
            ToMainMenu(true);
            Choose("Multi Player");
            Assert.True(UntilShown("Local Game"));
            Choose("Local Game");
            Assert.True(UntilShown("Local Lobby"));
        }

        void StartLocalGame()
        {
            ToLocalLobby();
            Press(Buttons.Start, PlayerIndex.Two);
            Assert.True(UntilShown("Player2"));
            // DPadUp then A presses the lobby's start item; the wait is up to 3000 frames for
            // GameTask to report isStart.
            Press(Buttons.DPadUp);
            Press(Buttons.A);
            Assert.True(Until(() => GameTask.Instance != null && GameTask.Instance.isStart, 3000));
        }

        [Fact]
        public void TheLocalLobbySignsInBothPadsTheSecondJoinsWithStartAndBackLeaves()
        {
            ToLocalLobby();
            // Entering the lobby signs in two gamers, but only Player1 is listed until pad two
            // presses Start.
            Assert.True(Until(() => Gamer.SignedInGamers.Count == 2));
            Assert.True(UntilShown("Player1"));
            Assert.DoesNotContain("Player2", Screen);

            Press(Buttons.Start, PlayerIndex.Two);
            Assert.True(UntilShown("Player2"));
            Assert.Contains("Player1  Ready", Screen);
            Assert.Contains("Player2  Ready", Screen);
            // The second player slot is bound to pad two, the pad that joined.
            Assert.Equal(PlayerIndex.Two, Game.GameOption.Player[1].Index);

            // 2P のパッドが抜けたら 2P の準備が消え、Redy では始まらない
            GamePad.SetState(PlayerIndex.Two, new GamePadState());
            // Two frames after the unplug, the slot is empty and the join prompt follows the
            // Player1 line directly.
            Frames(2);
            Assert.Null(Game.GameOption.Player[1]);
            Assert.Contains("Player1  Ready" + Environment.NewLine + "Player 2: press Start to join.", Screen);
            Press(Buttons.DPadUp);
            Press(Buttons.A);
            // Sixty frames after the start item is pressed, the lobby is still shown, so the game
            // did not start with one player.
            Frames(60);
            Assert.Contains("Local Lobby", Screen);
            // Pad two must be connected again before its Start can join.
            Release(PlayerIndex.Two);
            Press(Buttons.Start, PlayerIndex.Two);
            Assert.True(UntilShown("Player2"));

            Press(Buttons.B);
            Assert.True(UntilShown("Local Game"));
            // B leaves for the Local Game menu and clears the second player.
            Assert.Null(Game.GameOption.Player[1]);
        }

        [Fact]
        public void RedyStartsStage2WhereABlueShotEndsWave1AndBothPlayersShareOneShield()
        {
            StartLocalGame();
            Assert.Equal(GamePlayMode.Multi, Game.GameOption.playMode);
            Assert.Contains("2P", Screen);
            // Waits for four enemies in Action. The Enemy_t1 box is kept and the others are
            // destroyed, so only the box is left of wave 1.
            Assert.True(Until(() => Objects(CharacterType.Enemy).Count(e => e.State.State == CharacterStateType.Action) == 4));
            CharacterObject box = Objects(CharacterType.Enemy).Single(e => e.State.detailes == CharacterDetailesType.Enemy_t1);
            Objects(CharacterType.Enemy).Where(e => e != box).ToList().ForEach(e => e.ChangeState(CharacterStateType.Destroy));

            GamePad.SetState(PlayerIndex.Two, new GamePadState(new Vector2(1, 0), Vector2.Zero, 0, 0));
            Frames(10);
            // After ten frames with pad two's stick right, its B must destroy the box within 120
            // frames. Boss2 must then appear within 1000 frames.
            Press(Buttons.B, PlayerIndex.Two);
            Assert.True(Until(() => IsDestroyed(box), 120));
            Assert.True(Until(() => Objects(CharacterType.Enemy).Any(e => e.State.detailes == CharacterDetailesType.Boss2), 1000));
            HoldScript();

            Vector3 start1 = Task.Player1.PlayerObject.State.Position;
            Vector3 start2 = Task.Player2.PlayerObject.State.Position;
            // Only pad two's stick is moved; player one must stay exactly where it was.
            GamePad.SetState(PlayerIndex.Two, new GamePadState(new Vector2(1, 0), Vector2.Zero, 0, 0));
            Frames(30);
            Release(PlayerIndex.Two);
            Assert.Equal(start1, Task.Player1.PlayerObject.State.Position);
            Assert.NotEqual(start2, Task.Player2.PlayerObject.State.Position);

            Hold(Buttons.A, 3);
            Frames(2);
            // Both players' shots lower the one Task.Shield: it is 97–99 after pad one's A, and
            // 94–97 after pad two's.
            Assert.InRange(Task.Shield, 97, 99);
            GamePad.SetState(PlayerIndex.Two, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
            Frames(3);
            Release(PlayerIndex.Two);
            Frames(2);
            Assert.InRange(Task.Shield, 94, 97);

            Frames(120);
            Vector3 between = (Task.Player1.PlayerObject.State.Position + Task.Player2.PlayerObject.State.Position) / 2;
            // After 120 frames, the camera looks at 0.7 times the players' midpoint, to one
            // decimal place. For example, players at X 10 and 0 give midpoint 5, so LookAt.X is
            // about 3.5.
            Assert.Equal(between.X * 0.7f, Task.Camera.LookAt.X, 1);
            Assert.Equal(between.Z * 0.7f, Task.Camera.LookAt.Z, 1);
        }

        [Fact]
        public void WhenOnePlayerIsDownTheOtherFollowsAndContinueRestartsTheGame()
        {
            StartLocalGame();
            HoldScript();
            Frames(300);
            Task.Player1.PlayerObject.ChangeState(CharacterStateType.Destroy);
            // Destroying player one also makes player two inactive, without touching it.
            Assert.True(Until(() => !Task.Player2.IsActive));

            Assert.True(UntilShown("Continue?", 3000));
            Choose("Continue");
            Assert.True(Until(() => GameTask.Instance != null && GameTask.Instance.isStart, 3000));
            // Continue starts a new game with player one's score back at 0.
            Assert.Equal(0, Task.Player1.Score);

            Frames(300);
            Task.Player2.PlayerObject.ChangeState(CharacterStateType.Destroy);
            Assert.True(UntilShown("Continue?", 3000));
            Choose("Exit Game");
            Assert.True(UntilShown("Press Start", 3000));
        }

        [Fact]
        public void AClearedLocalGamePlaysTheCreditsBeforeTheContinueScreen()
        {
            StartLocalGame();
            Task.StageManager.IsSuccess = true;
            Task.StageManager.IsStageClear = true;

            Assert.True(UntilShown("Thank you for playing", 3000));
            // Unlike the single-player test, which waits for HIGH SCORES, this wait after the
            // credits ends at the Continue? screen.
            Assert.True(UntilShown("Continue?", 3000));
        }
    }
}
