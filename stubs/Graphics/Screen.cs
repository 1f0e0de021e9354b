// Stand-in for XNA 3.1: the screen. Nothing is drawn; the texts a frame draws with SpriteBatch.DrawString are written
// to standard output as one block whenever they differ from the previous frame's, a line for each height on the
// screen, left to right.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    static class Screen
    {
        static SortedDictionary<int, SortedDictionary<float, string>> frameLines = new SortedDictionary<int, SortedDictionary<float, string>>();
        static string shown = "";

        internal static void DrawString(string text, Vector2 position)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            lock (frameLines)
            {
                SortedDictionary<float, string> line;
                if (!frameLines.TryGetValue((int)position.Y, out line))
                {
                    line = new SortedDictionary<float, string>();
                    frameLines.Add((int)position.Y, line);
                }
                string before;
                line.TryGetValue(position.X, out before);
                line[position.X] = before == null ? text : before + " " + text;
            }
        }

        // 新しい Game は何も出ていない画面から始まる
        internal static void Clear()
        {
            lock (frameLines)
            {
                frameLines.Clear();
                shown = "";
            }
        }

        internal static void Present()
        {
            lock (frameLines)
            {
                string frame = string.Join(Environment.NewLine, frameLines.Values.Select(line => string.Join("  ", line.Values)));
                if (frame != shown)
                {
                    Console.WriteLine("----");
                    Console.WriteLine(frame);
                    shown = frame;
                }
                frameLines.Clear();
            }
        }
    }
}
