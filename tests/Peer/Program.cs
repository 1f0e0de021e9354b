/*
 * A background thread queues each stdin line as a command and adds "quit" when input ends. The
 * main loop takes at most one command per tick, keeps a pressed pad Two button down for three
 * ticks, and advances the game until "quit" arrives or Tick returns false.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Octagon.Tests.Peer
{
    /// <summary>
    /// ネットワークのテストの相手になる二つ目のプログラム。テストと同じく自分で購入済みにして GameMain を動かし、
    /// 標準入力の一行ごとにパッド Two のボタンを押す ("press A" など)。画面のテキストは標準出力に出る。
    /// "state" はプレイ中の得点とシールドを書き出す。
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Guide.SimulateTrialMode = false;
            ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Enqueue(line);
                }
                commands.Enqueue("quit");
            });
            // As a background thread, a reader still blocked in ReadLine does not keep the process
            // alive after the loop ends.
            reader.IsBackground = true;
            reader.Start();

            using (GameMain game = new GameMain())
            {
                Buttons button = 0;
                int hold = 0;
                string command = null;
                while (command != "quit")
                {
                    // TryDequeue leaves command null when the queue is empty, so neither branch
                    // runs and the loop continues.
                    if (commands.TryDequeue(out command) && command.StartsWith("press "))
                    {
                        // Substring(6) drops "press ", so "press A" parses "A". An unknown name
                        // makes Enum.Parse throw.
                        button = (Buttons)Enum.Parse(typeof(Buttons), command.Substring(6));
                        hold = 3;
                    }
                    else if (command == "state" && PlayGame.GameTask.Instance != null)
                    {
                        PlayGame.GameTask task = PlayGame.GameTask.Instance;
                        Console.WriteLine("[state] score1=" + task.Player1.Score + " score2=" + task.Player2.Score + " shield=" + task.Shield);
                    }
                    // The comparison runs before the decrement, so a hold of 3 sends the button on
                    // ticks 3, 2 and 1, then sends no buttons.
                    GamePad.SetState(PlayerIndex.Two, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, hold-- > 0 ? button : 0));
                    if (!game.Tick())
                    {
                        break;
                    }
                    Thread.Sleep(5);
                }
            }
        }
    }
}
