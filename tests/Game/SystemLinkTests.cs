/*
 * These tests run a second copy of the game, tests/Peer, as a child process and play System Link
 * matches between it and this process's game. The peer is driven through its standard input with
 * "press <button>" and "state" lines. Its standard output is gathered into peerOutput on a reader
 * thread. PeerScreen reads the last block after a "----" marker as the peer's current screen. Both
 * games get the same random port, and ToLobbies then StartMatch bring the two from title to a
 * running match. Dispose stops the peer before the base cleanup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Character;
using Octagon.PlayGame;
using Xunit;

namespace Octagon.Tests.Game
{
    /// <summary>
    /// このプロセスのゲームと、もう一つのプログラム (tests/Peer) のゲームが System Link で遊ぶ
    /// </summary>
    public class SystemLinkTests : PlayTest
    {
        /// <summary>
        /// Stays null in tests that never call StartPeer; Dispose checks for that.
        /// </summary>
        Process peer;
        /// <summary>
        /// Written by the output-reader thread and read by the test thread, so every access locks
        /// it.
        /// </summary>
        StringBuilder peerOutput = new StringBuilder();
        /// <summary>
        /// Random.Next excludes its upper bound, so the port is between 32000 and 41999, and each
        /// test instance picks its own.
        /// </summary>
        string port = new Random().Next(32000, 42000).ToString();

        public SystemLinkTests()
        {
            // Sets the port for this process's game, and StartPeer passes the same value to the
            // peer, so both sides meet on one port.
            Environment.SetEnvironmentVariable("XNA_SYSTEMLINK_PORT", port);
        }

        string PeerScreen
        {
            get
            {
                // The lock keeps the reader thread from appending while the text is copied.
                lock (peerOutput)
                {
                    string text = peerOutput.ToString();
                    // Only the text after the last "----" counts. For example, "A\n----\nB" gives
                    // "\nB", and text with no marker gives "".
                    int frame = text.LastIndexOf("----");
                    return frame < 0 ? "" : text.Substring(frame + 4);
                }
            }
        }

        string PeerOutput { get { lock (peerOutput) { return peerOutput.ToString(); } } }

        void StartPeer()
        {
            // The peer's path is taken relative to the test binaries' folder.
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "../../../Peer/bin/Peer.dll"));
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.Environment["XNA_SYSTEMLINK_PORT"] = port;
            // The peer gets its own storage folder, so the two games never write to the same one.
            info.Environment["XNA_STORAGE_PATH"] = StorageFolder + "-peer";
            peer = Process.Start(info);
            // Each received line is appended under the lock. BeginOutputReadLine must follow this
            // handler so that no line is missed.
            peer.OutputDataReceived += (sender, e) => { lock (peerOutput) { peerOutput.AppendLine(e.Data); } };
            peer.BeginOutputReadLine();
        }

        /// <summary>相手の画面にテキストが出るまで、このゲームも進めながら待つ</summary>
        bool UntilPeerShows(string text)
        {
            // Until keeps this game running while it waits, which the peer's side of a session may
            // need.
            return Until(() => PeerScreen.Contains(text), 3000);
        }

        /// <summary>相手のボタンを押し、相手の画面が変わるまで (上限あり) 待つ</summary>
        void PeerPress(string button)
        {
            // Notes the output length first, so any new output after the press counts as the
            // peer's screen changing.
            int shown = PeerOutput.Length;
            peer.StandardInput.WriteLine("press " + button);
            // The result is ignored: a press that changes nothing on the peer waits out the limit
            // and does not fail the test.
            Until(() => PeerOutput.Length > shown, 1000);
            // The condition never holds, so this always runs the full 30 and gives the peer time
            // to settle before the next command.
            Until(() => false, 30);
        }

        void PeerChoose(string item)
        {
            // Waits for the item and a ">  " cursor to be on the peer's screen before moving.
            Assert.True(Until(() => PeerScreen.Contains(item) && PeerScreen.Contains(">  "), 3000));
            // Presses down at most 8 times, stopping as soon as the cursor stands on the item. The
            // Assert below fails if 8 presses never reach it.
            for (int i = 0; i < 8 && !PeerScreen.Contains(">  " + item); i++)
            {
                PeerPress("DPadDown");
            }
            Assert.Contains(">  " + item, PeerScreen);
            PeerPress("A");
        }

        /// <summary>相手がロビーを作り、こちらがクイックマッチで入る</summary>
        void ToLobbies()
        {
            StartPeer();
            Assert.True(UntilPeerShows("Press Start"));
            PeerPress("Start");
            Assert.True(UntilPeerShows("Single Player"));
            PeerChoose("Multi Player");
            PeerChoose("System Link Game");
            PeerChoose("Create Lobby");
            // The peer's lobby is open once its screen shows the Player2 slot.
            Assert.True(UntilPeerShows("Player2"));

            // The argument is true here, as in the full-game tests, because the trial menu has no
            // Multi Player item.
            ToMainMenu(true);
            Choose("Multi Player");
            Choose("System Link Game");
            Choose("Quick Match");
            // Both players must be listed on this side, and then on the peer.
            Assert.True(Until(() => Screen.Contains("Player1") && Screen.Contains("Player2"), 3000));
            Assert.True(UntilPeerShows("Player1"));
        }

        void StartMatch()
        {
            ToLobbies();
            // Up then A, on this side and then on the peer, is what readies both players and
            // starts the match.
            Press(Buttons.DPadUp);
            Press(Buttons.A);
            PeerPress("DPadUp");
            PeerPress("A");
            Assert.True(Until(() => GameTask.Instance != null && GameTask.Instance.isStart, 3000));
            // The peer has started too once its screen shows "2P".
            Assert.True(UntilPeerShows("2P"));
        }

        [Fact]
        public void ALobbyCreatedOnOneProgramIsFoundByQuickMatchAndRedyOnBothStartsTheGame()
        {
            StartMatch();
            Assert.Equal(GamePlayMode.MultiLive, Game.GameOption.playMode);
            // This side joined by quick match, so it is the client. It plays Player2 locally and
            // sees Player1 as remote.
            Assert.Equal(SessionMode.Client, Game.GameOption.sessionMode);
            Assert.True(Task.Player2.PlayerObject != null && !Task.Player2.IsRemoto);
            Assert.True(Task.Player1.IsRemoto);
        }

        [Fact]
        public void TheHostsEnemiesShotsKillsShieldScoresAndPauseReachTheOtherSide()
        {
            StartMatch();
            // The enemies here come from the host, so they are found with RemoteObjects.
            Assert.True(Until(() => RemoteObjects(CharacterType.Enemy).Count == 4, 3000));
            CharacterObject red = RemoteObjects(CharacterType.Enemy).Single(e => e.State.color == CharcterColor.Red);

            // Places Player2 in line with the red enemy: same X, 20 further along Z, at height 10.
            Task.Player2.PlayerObject.State.Position = new Vector3(red.State.Position.X, 10, red.State.Position.Z + 20);
            Hold(Buttons.A, 3);
            Assert.True(Until(() => !red.IsActive, 600));
            Assert.Equal(10, Task.Player2.Score);
            // The shield must also drop below 100 during this play.
            Assert.True(Until(() => Task.Shield < 100, 600));
            // Asks the peer for its state up to 20 times, running this game in between, until the
            // peer reports score2=10.
            for (int i = 0; i < 20 && !PeerOutput.Contains("score2=10"); i++)
            {
                peer.StandardInput.WriteLine("state");
                Until(() => false, 30);
            }
            Assert.Contains("score2=10", PeerOutput);

            Press(Buttons.Start);
            // Start pauses this game at once, and the pause screen must then show on the peer.
            Assert.True(Task.GameScene.IsPause);
            Assert.True(UntilPeerShows("Resume Game"));
        }

        [Fact]
        public void WhenBothAreDownContinueOnOneRestartsBoth()
        {
            StartMatch();
            // Lets the match run for 360 frames before Player2 is destroyed.
            Frames(360);
            Task.Player2.PlayerObject.ChangeState(CharacterStateType.Destroy);
            Assert.True(UntilShown("Continue?", 3000));
            Assert.True(UntilPeerShows("Continue?"));

            // Continue is chosen only on this side, yet both games must start again.
            Choose("Continue");
            Assert.True(Until(() => GameTask.Instance != null && GameTask.Instance.isStart, 3000));
            Assert.True(UntilPeerShows("2P"));
        }

        [Fact]
        public void BackLeavesTheLobbyAndALostPeerInTheGameEndsItWithTheErrorBox()
        {
            ToLobbies();
            Press(Buttons.B);
            Assert.True(UntilShown("Quick Match"));
            // After B, the peer's lobby no longer lists Player1.
            Assert.True(Until(() => !PeerScreen.Contains("Player1")));

            // Quick match after leaving must find the same lobby again.
            Choose("Quick Match");
            Assert.True(UntilPeerShows("Player1"));
            Press(Buttons.DPadUp);
            Press(Buttons.A);
            PeerPress("DPadUp");
            PeerPress("A");
            Assert.True(Until(() => GameTask.Instance != null && GameTask.Instance.isStart, 3000));

            // Killing the peer mid-game must bring up the lost-connection message and then the
            // title.
            peer.Kill();
            Assert.True(Until(() => Output.Contains("The connection to the other player was lost."), 3000));
            Assert.True(UntilShown("Press Start", 3000));
        }

        [Fact]
        public void BackWhileTheLobbyIsBeingCreatedLeavesNoSessionAndTheLobbyOpensAgain()
        {
            ToMainMenu(true);
            Choose("Multi Player");
            Choose("System Link Game");
            Choose("Create Lobby");
            Press(Buttons.B);
            Assert.True(UntilShown("Quick Match"));
            // Sleeps in real time, not frames, so any work left over from the cancelled creation
            // can finish before the checks.
            Thread.Sleep(2500);
            Frames(30);
            // Backing out during creation must leave no network session.
            Assert.Null(Game.NetworkManager.NetworkSession);

            Choose("Create Lobby");
            Assert.True(Until(() => Game.NetworkManager.NetworkSession != null, 3000));
            Frames(60);
            Assert.True(UntilShown("Player1"));
            // Creating the lobby a second time must not show the profile error.
            Assert.DoesNotContain("This profile can't use this feature.", Output);
        }

        [Fact]
        public void RedyPushedWhenTheHostEndsTheLobbyShowsTheErrorBox()
        {
            ToLobbies();
            // Moves the focus onto the ready button before the host leaves.
            Press(Buttons.DPadUp);
            // Written straight to the peer without PeerPress, so this side does not wait for the
            // peer's screen.
            peer.StandardInput.WriteLine("press B");
            Assert.True(Until(() => Game.NetworkManager.NetworkSession == null, 3000));
            // A is held for 2 frames after the session is gone, so the press lands on a lobby
            // whose host has left.
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
            Frames(2);
            Release(PlayerIndex.One);
            Assert.True(Until(() => Output.Contains("The connection to the other player was lost."), 3000));
            Assert.True(UntilShown("Quick Match", 3000));
        }

        [Fact]
        public void QuickMatchWithNobodyHostingShowsTheSearchError()
        {
            ToMainMenu(true);
            Choose("Multi Player");
            Choose("System Link Game");
            Choose("Quick Match");
            // With no peer running, quick match must end in the search error.
            Assert.True(UntilShown("No lobby was found.", 3000));
        }

        public override void Dispose()
        {
            if (peer != null)
            {
                // Kill throws on a process that has already exited, so it is called only on a peer
                // that is still running.
                if (!peer.HasExited)
                {
                    peer.Kill();
                }
                // Waits up to 5 seconds for the peer to exit before the base Dispose runs.
                peer.WaitForExit(5000);
            }
            base.Dispose();
        }
    }
}
