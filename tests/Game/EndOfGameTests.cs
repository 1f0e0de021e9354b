/*
 * Tests of how a game ends. Each test drives a fresh GameMain through the PlayTest helpers and
 * forces the ending by setting game state directly instead of playing it out. It then advances
 * frames until the expected text is in the last printed frame. Saved scores are checked on disk
 * under the test's storage folder, through GetScoreList, and through GameOption.newrecord, which
 * holds the slot the last SaveScore took.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Character;
using Xunit;

namespace Octagon.Tests.Game
{
    public class EndOfGameTests : PlayTest
    {
        /// <summary>
        /// The storage stub opens a container as a folder under XNA_STORAGE_PATH, which GameTest
        /// points at StorageFolder. So a container named OctagonSave keeps its Octagon.sav here.
        /// </summary>
        string SaveFile { get { return Path.Combine(StorageFolder, "OctagonSave", "Octagon.sav"); } }

        /// <summary>
        /// Only the score varies; MaxChain 3, Stage 2 and the tag "Saved" are fixed, so the
        /// leaderboard test can read "Saved  2" back as tag and stage.
        /// </summary>
        ScoreData Score(int score)
        {
            var data = new ScoreData();
            data.Score = score;
            data.MaxChain = 3;
            data.Stage = 2;
            data.GamerTag = "Saved";
            return data;
        }

        /// <summary>
        /// Reaches the paid main menu, then advances frames until GameMain has a StorageDevice,
        /// because the tests below call SaveScore and GetScoreList directly.
        /// </summary>
        void ToPaidMenuWithStorage()
        {
            ToMainMenu(true);
            Assert.True(Until(() => Game.StorageDevice != null));
        }

        [Fact]
        public void AFullGameOverSavesTheScoreAndTheScoreScreenShowsItAsTheNewRecord()
        {
            StartSinglePlay(true);
            // With the script held, the only enemy is the blue one placed at the origin; the
            // shield and score are preset before it appears.
            HoldScript();
            Task.Player1.Score = 1230;
            Task.SetShield(100);
            Enemy(CharcterColor.Blue, 0, 0);

            Assert.True(UntilShown("HIGH SCORES", 3000));
            // Slot 0 is the top of the list, so the first save into an empty list is reported as
            // the record.
            Assert.Equal(0, Game.GameOption.newrecord);
            Assert.True(UntilShown("1st  Player1"));
            Assert.True(File.Exists(SaveFile));
            ScoreData first = Game.GetScoreList()[0];
            Assert.Equal(1230, first.Score);
            Assert.Equal("Player1", first.GamerTag);
            // The saved stage is the one that was played, 1, while the gamertag is the signed-in
            // Player1.
            Assert.Equal(1, first.Stage);

            Press(Buttons.A);
            Assert.True(UntilShown("Press Start"));
        }

        [Fact]
        public void AClearedStagePlaysTheStaffRollToItsEndAndThenTheScoreScreen()
        {
            StartSinglePlay(true);
            // Setting both flags ends the stage without playing it. Each UntilShown then waits up
            // to 3000 frames from where the previous one stopped, so the texts must appear in this
            // order.
            Task.StageManager.IsSuccess = true;
            Task.StageManager.IsStageClear = true;

            Assert.True(UntilShown("Staff", 3000));
            Assert.True(UntilShown("Thank you for playing", 3000));
            Assert.True(UntilShown("STAFF CREDITS", 3000));
            Assert.True(UntilShown("HIGH SCORES", 3000));
        }

        [Fact]
        public void LeaderBoardsShowTheSavedTopTenAndGoBackToTheTitle()
        {
            ToPaidMenuWithStorage();
            Game.SaveScore(Score(700));
            Choose("Leaderboards");

            // Score lines read rank, tag and stage separated by two spaces; slots without a score
            // show "---" and "--".
            Assert.True(UntilShown("HIGH SCORES", 3000));
            Assert.True(UntilShown("1st  Saved  2"));
            Assert.Contains("10th  ---  --", Screen);
            Press(Buttons.B);
            Assert.True(UntilShown("Press Start", 3000));
        }

        [Fact]
        public void StartPausesThePauseMenuResumesAndItsExitEndsTheGame()
        {
            StartSinglePlay(true);
            Press(Buttons.Start);
            Assert.True(UntilShown("Resume Game"));
            // Start pauses the scene itself, not only the menu on screen.
            Assert.True(Task.GameScene.IsPause);

            Choose("Resume Game");
            // Output is the message shown if the wait fails, so the whole printed history appears
            // in the test report.
            Assert.True(Until(() => !Task.GameScene.IsPause), Output);
            Assert.DoesNotContain("Resume Game", Screen);

            Press(Buttons.Start);
            Assert.True(UntilShown("Resume Game"));
            Choose("Exit Game");
            Assert.True(UntilShown("Continue?", 3000));
        }

        [Fact]
        public void AScoreMergesIntoTheTopTenInOrderAndReportsItsSlotAsTheRecord()
        {
            ToPaidMenuWithStorage();

            // Trace: the empty list takes 500 at slot 0, then 300 at slot 1, then 900 at slot 0,
            // pushing the others down. A score of 0 gets -1, meaning no slot.
            Game.SaveScore(Score(500));
            Assert.Equal(0, Game.GameOption.newrecord);
            Game.SaveScore(Score(300));
            Assert.Equal(1, Game.GameOption.newrecord);
            Game.SaveScore(Score(900));
            Assert.Equal(0, Game.GameOption.newrecord);
            Game.SaveScore(Score(0));
            Assert.Equal(-1, Game.GameOption.newrecord);

            ScoreData[] list = Game.GetScoreList();
            // The 0 was not entered: the fourth entry is the placeholder (tag "---", score 0), and
            // the list keeps its length of 10.
            Assert.Equal(new[] { 900, 500, 300, 0 }, Array.ConvertAll(list[..4], s => s.Score));
            Assert.Equal("---", list[3].GamerTag);
            Assert.Equal(10, list.Length);
        }

        [Fact]
        public void AnUnreadableSaveIsIgnoredByTheListAndRefusedAndDeletedBySaving()
        {
            ToPaidMenuWithStorage();
            // Writes text that is not a save where the save file goes.
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
            File.WriteAllText(SaveFile, "not a save");

            // Reading an unreadable file gives the placeholder list. Saving over it throws and
            // leaves no file behind.
            Assert.Equal("---", Game.GetScoreList()[0].GamerTag);
            Assert.Throws<InvalidOperationException>(() => Game.SaveScore(Score(100)));
            Assert.False(File.Exists(SaveFile));
        }
    }
}
