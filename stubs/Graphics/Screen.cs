// Stand-in for XNA 3.1: the screen. Nothing is drawn; the texts a frame draws with SpriteBatch.DrawString are written
// to standard output as one block whenever they differ from the previous frame's.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    static class Screen
    {
        static List<string> frameTexts = new List<string>();
        static List<string> shownTexts = new List<string>();

        internal static void DrawString(string text)
        {
            lock (frameTexts)
            {
                frameTexts.Add(text);
            }
        }

        internal static void Present()
        {
            lock (frameTexts)
            {
                if (!frameTexts.SequenceEqual(shownTexts))
                {
                    Console.WriteLine("----");
                    foreach (string text in frameTexts)
                    {
                        Console.WriteLine(text);
                    }
                    shownTexts = frameTexts;
                }
                frameTexts = new List<string>();
            }
        }
    }
}
