/*
 * These tests start a single-player game with StartSinglePlay, step it frame by frame, and check
 * what follows: enemies, shots, score, shield, bombs, the boss timer and the field colour. After
 * the start, most tests call HoldScript and place their own enemies with Enemy(colour, x, z). They
 * then feed pad input through Hold or GamePad.SetState. Results are read from the shared Task
 * object. They are waited on with Until or UntilShown, where the second argument is the limit.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Character;
using Octagon.PlayGame;
using Xunit;

namespace Octagon.Tests.Game
{
    public class SinglePlayTests : PlayTest
    {
        [Fact]
        public void TheTrialPlaysStage3UntilItsTimeRunsOutAndShowsTheAdScreen()
        {
            // The argument is false here and true in every full-game test, so false is what leads
            // to the trial's ad screen checked below.
            StartSinglePlay(false);
            Assert.True(Until(() => Objects(CharacterType.Enemy).Count == 3));
            // Stage 3 shows exactly three enemies, and none of them is yellow.
            Assert.DoesNotContain(Objects(CharacterType.Enemy), e => e.State.color == CharcterColor.Yellow);

            // The limit is large because the trial must run until its own time is used up.
            Assert.True(UntilShown("Thank you for playing", 6000));
            // The trial ends without a save file under StorageFolder/OctagonSave.
            Assert.False(File.Exists(Path.Combine(StorageFolder, "OctagonSave", "Octagon.sav")));
        }

        [Fact]
        public void TheFullGamePlaysStage1WhereARedShotKillsTheRedEnemyInFront()
        {
            StartSinglePlay(true);
            Assert.True(Until(() => Objects(CharacterType.Enemy).Count == 4));
            // Single throws unless exactly one of the four stage enemies is red, so the stage
            // layout is part of what this test checks.
            var red = Objects(CharacterType.Enemy).Single(e => e.State.color == CharcterColor.Red);

            // Holding A for 3 frames fires the shot that must reach the red enemy.
            Hold(Buttons.A, 3);
            Assert.True(Until(() => IsDestroyed(red), 120));
            // One kill scores 10.
            Assert.Equal(10, Task.Player1.Score);
        }

        [Fact]
        public void AShotOfAnotherColourBouncesOffAndCostsShieldThatComesBack()
        {
            StartSinglePlay(true);
            HoldScript();
            var blue = Enemy(CharcterColor.Blue, 0, -30);

            Hold(Buttons.A, 3);
            Frames(2);
            // A bounced shot costs some shield, but no more than 5 points of the full 100.
            Assert.InRange(Task.Shield, 95, 99);
            Frames(40);
            // The blue enemy survives the red shot, and no points are scored.
            Assert.False(IsDestroyed(blue));
            Assert.Equal(0, Task.Player1.Score);
            // The shield refills to exactly 100 on its own within the limit.
            Assert.True(Until(() => Task.Shield == 100, 600));
        }

        [Fact]
        public void AComboOfThreeShowsTheChainAndFillsTheBombGauge()
        {
            StartSinglePlay(true);
            HoldScript();
            // Three red enemies stand in a line on x = 0, at z -25, -40 and -55, so shots along
            // that line meet them one after another.
            var line = new[] { Enemy(CharcterColor.Red, 0, -25), Enemy(CharcterColor.Red, 0, -40), Enemy(CharcterColor.Red, 0, -55) };

            // A is held for 80 frames so the shots keep coming until the third enemy is hit.
            Hold(Buttons.A, 80);
            Assert.True(Until(() => line.All(IsDestroyed), 120));
            // Waits until no shot is left, so the chain has ended before its totals are read.
            Assert.True(Until(() => Objects(CharacterType.Shot).Count == 0, 600));
            Assert.Equal(3, Task.MaxChain);
            // A chain of three puts 9 into the bomb gauge.
            Assert.Equal(9, Task.Player1.Bomb);
            // Each kill in the chain scores 10 times its place in the chain: 10 for the first, 20
            // for the second, 30 for the third.
            Assert.Equal(10 + 20 + 30, Task.Player1.Score);
        }

        [Fact]
        public void BombsOfAColourKillOnlyThatColour()
        {
            StartSinglePlay(true);
            HoldScript();
            var red = Enemy(CharcterColor.Red, 0, -15);
            var white = Enemy(CharcterColor.White, 0, 15);
            // Fills the bomb gauge so the bomb can be used right away.
            Task.Player1.Bomb = 100;
            Frames(1);

            // The fourth argument fully presses the right trigger, and no buttons are down.
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1));
            Frames(90);
            Assert.True(IsDestroyed(red));
            Assert.False(IsDestroyed(white));
            // Every bomb object is red, which matches the one enemy it killed.
            Assert.All(Objects(CharacterType.Bom), bomb => Assert.Equal(CharcterColor.Red, bomb.State.color));
        }

        [Fact]
        public void AHitWithNoShieldLeftKillsThePlayerAndEndsTheGame()
        {
            StartSinglePlay(true);
            HoldScript();
            Task.SetShield(100);
            Enemy(CharcterColor.Blue, 0, 0);

            // Either sign of the player's death is enough: Player1 becomes inactive, or its object
            // is destroyed.
            Assert.True(Until(() => !Task.Player1.IsActive || IsDestroyed(Task.Player1.PlayerObject), 60));
            Assert.True(Until(() => Task.isEndGame, 300));
            // A death ends the game as a failure.
            Assert.False(Task.IsSuccess);
        }

        [Fact]
        public void TheBossTimerRunningOutFailsTheGroupAndTheStage()
        {
            StartSinglePlay(true);
            HoldScript();
            // Creating group 1 directly starts the boss timer without waiting for the script.
            Task.StageManager.CreateEnemyGroup(new OctagonLibrary.Stage.StageCommand_CreateGroup { Id = 1 });
            Assert.True(Task.BossTimer.IsActive);

            // The stage counts as cleared once the timer runs out, even though the group failed.
            Assert.True(Until(() => Task.StageManager.IsStageClear, 4000));
            Assert.True(Task.BossTimer.timespan <= TimeSpan.Zero);
            Assert.False(Task.StageManager.IsSuccess);
            // The bosses that are left do not die; they all switch to Leave.
            Assert.All(Objects(CharacterType.Enemy), boss => Assert.Equal(CharacterStateType.Leave, boss.State.State));
        }

        [Fact]
        public void AColourChangeMovesTheFieldToItsColourInItsTime()
        {
            StartSinglePlay(true);
            HoldScript();
            // NowColor is private, so the test reads it through reflection.
            FieldInfo now = typeof(Field).GetField("NowColor", BindingFlags.NonPublic | BindingFlags.Instance);
            Vector3 start = (Vector3)now.GetValue(Task.Field);
            var red = new Vector3(1, 0, 0);

            Task.Field.SetChangeColor(red, 500);
            Frames(15);
            // After 15 frames the change is part way, so the green value, which falls toward red's
            // 0, must lie between 30% and 70% of its start.
            Assert.InRange(((Vector3)now.GetValue(Task.Field)).Y, start.Y * 0.3f, start.Y * 0.7f);
            Frames(30);
            // After 45 frames in all the colour is exactly red, so the change ends on its target.
            Assert.Equal(red, (Vector3)now.GetValue(Task.Field));
        }
    }
}
