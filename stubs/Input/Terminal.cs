// Stand-in for XNA 3.1: the gamepad device. When standard input is a terminal, keys drive pads One and Two (Tab
// switches between them; pads Three and Four are not connected). A terminal reports no key release, so a key press
// holds its control for a few frames; a key's auto-repeat keeps it held.
//   Arrow keys: DPad          W A S D: left stick        I J K L: right stick
//   1 2 3 4: A B X Y          Enter: Start               Backspace: Back
//   Q / E: left / right trigger                          Z / C: left / right shoulder
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    static class Terminal
    {
        const int holdFrames = 8;
        static Dictionary<ConsoleKey, int>[] held = { new Dictionary<ConsoleKey, int>(), new Dictionary<ConsoleKey, int>() };
        static int activePad;

        // Game が毎フレーム呼ぶ: 押されたキーを読んで、パッド One と Two の状態を作る
        internal static void Poll()
        {
            if (Console.IsInputRedirected)
            {
                return;
            }
            while (Console.KeyAvailable)
            {
                ConsoleKey key = Console.ReadKey(true).Key;
                if (key == ConsoleKey.Tab)
                {
                    activePad = 1 - activePad;
                    Console.WriteLine("[Keyboard] pad " + (activePad == 0 ? "One" : "Two"));
                }
                else
                {
                    held[activePad][key] = holdFrames;
                }
            }
            for (int pad = 0; pad < 2; pad++)
            {
                GamePad.SetState((PlayerIndex)pad, State(held[pad]));
                foreach (ConsoleKey key in new List<ConsoleKey>(held[pad].Keys))
                {
                    if (--held[pad][key] <= 0)
                    {
                        held[pad].Remove(key);
                    }
                }
            }
        }

        static GamePadState State(Dictionary<ConsoleKey, int> keys)
        {
            List<Buttons> buttons = new List<Buttons>();
            Button(keys, ConsoleKey.UpArrow, Buttons.DPadUp, buttons);
            Button(keys, ConsoleKey.DownArrow, Buttons.DPadDown, buttons);
            Button(keys, ConsoleKey.LeftArrow, Buttons.DPadLeft, buttons);
            Button(keys, ConsoleKey.RightArrow, Buttons.DPadRight, buttons);
            Button(keys, ConsoleKey.D1, Buttons.A, buttons);
            Button(keys, ConsoleKey.D2, Buttons.B, buttons);
            Button(keys, ConsoleKey.D3, Buttons.X, buttons);
            Button(keys, ConsoleKey.D4, Buttons.Y, buttons);
            Button(keys, ConsoleKey.Enter, Buttons.Start, buttons);
            Button(keys, ConsoleKey.Backspace, Buttons.Back, buttons);
            Button(keys, ConsoleKey.Z, Buttons.LeftShoulder, buttons);
            Button(keys, ConsoleKey.C, Buttons.RightShoulder, buttons);
            // Sticks and triggers are all or nothing: a held key gives exactly 1 on its axis, and
            // nothing gives a partial value, unlike a real pad's analog readings.
            return new GamePadState(Stick(keys, ConsoleKey.W, ConsoleKey.A, ConsoleKey.S, ConsoleKey.D),
                Stick(keys, ConsoleKey.I, ConsoleKey.J, ConsoleKey.K, ConsoleKey.L),
                keys.ContainsKey(ConsoleKey.Q) ? 1 : 0, keys.ContainsKey(ConsoleKey.E) ? 1 : 0, buttons.ToArray());
        }

        static void Button(Dictionary<ConsoleKey, int> keys, ConsoleKey key, Buttons button, List<Buttons> buttons)
        {
            if (keys.ContainsKey(key))
            {
                buttons.Add(button);
            }
        }

        static Vector2 Stick(Dictionary<ConsoleKey, int> keys, ConsoleKey up, ConsoleKey left, ConsoleKey down, ConsoleKey right)
        {
            return new Vector2((keys.ContainsKey(right) ? 1 : 0) - (keys.ContainsKey(left) ? 1 : 0),
                (keys.ContainsKey(up) ? 1 : 0) - (keys.ContainsKey(down) ? 1 : 0));
        }
    }
}
