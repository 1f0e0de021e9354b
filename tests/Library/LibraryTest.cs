/*
 * Shared helpers for the library tests: a content loader rooted at TestContent, a single 16 ms
 * frame, and a call that sets a pad's pressed buttons. The assembly attribute keeps every test in
 * this assembly from running in parallel, since pad state is set through the static GamePad.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Octagon.Tests.Library
{
    /// <summary>
    /// ライブラリのテストに共通の道具: テスト用コンテンツとパッドとフレームの時間
    /// </summary>
    public static class LibraryTest
    {
        public static ContentManager Content()
        {
            // Each call makes a new ContentManager, with no service provider, so loaded assets are
            // not shared between tests.
            return new ContentManager(null, "TestContent");
        }

        public static GameTime Frame()
        {
            // Total game time is zero, and the elapsed time is one 16 ms frame.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
        }

        public static void Pad(PlayerIndex index, params Buttons[] buttons)
        {
            // Called with no buttons, it releases every button on that pad.
            GamePad.SetState(index, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons));
        }
    }
}
