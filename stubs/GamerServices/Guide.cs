// Stand-in for XNA 3.1: the Guide (Xbox LIVE services and purchase, plain stand-ins).
// - ShowSignIn signs in a local profile, signed in to LIVE, for each of the first panes connected pads that has none.
// - A message box is written to standard output and completes with its focused button; the storage selector gives
//   a connected StorageDevice. Both complete at the next GamerServicesComponent update, where their callbacks run.
// - Purchase: IsTrialMode answers unpaid (true). Only a test's own call to SimulateTrialMode may change it;
//   ShowMarketplace buys nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static Queue<GuideResult> pending = new Queue<GuideResult>();

        static Guide()
        {
            SimulateTrialMode = true;
        }

        public static bool SimulateTrialMode { get; set; }
        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible
        {
            get
            {
                lock (pending)
                {
                    return pending.Count > 0;
                }
            }
        }

        /// <summary>
        /// Signs in before returning and ignores onlineOnly; XNA's call only opens the sign-in
        /// panel, and profiles appear later as players choose them.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four && paneCount > 0; index++)
            {
                if (GamePad.GetState(index).IsConnected)
                {
                    paneCount--;
                    Gamer.SignedInGamers.SignIn(index);
                }
            }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Marketplace] Nothing can be bought here; the game stays a trial.");
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(title, text, buttons, focusButton, icon, callback, state);
        }

        /// <summary>
        /// Nothing here checks the buttons or an open box: XNA accepts one to three buttons and
        /// throws if the Guide is already visible, while here each call just queues behind the
        /// others, and no box can be cancelled, so EndShowMessageBox never gives null.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + icon + "] " + title);
            Console.WriteLine(text);
            Console.WriteLine("[" + string.Join("] [", buttons) + "] -> " + focusButton);
            return Show(new GuideResult(callback, state, focusButton));
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).Value;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Show(new GuideResult(callback, state, new StorageDevice()));
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).Value;
        }

        static IAsyncResult Show(GuideResult result)
        {
            lock (pending)
            {
                pending.Enqueue(result);
            }
            return result;
        }

        // GamerServicesComponent が毎フレーム呼ぶ: 表示中のものを完了してコールバックを呼ぶ
        internal static void Update()
        {
            GuideResult[] results;
            lock (pending)
            {
                results = pending.ToArray();
            }
            foreach (GuideResult result in results)
            {
                result.Complete();
                lock (pending)
                {
                    pending.Dequeue();
                }
            }
        }

        class GuideResult : IAsyncResult
        {
            AsyncCallback callback;
            ManualResetEvent done = new ManualResetEvent(false);

            public GuideResult(AsyncCallback callback, object state, object value)
            {
                this.callback = callback;
                AsyncState = state;
                Value = value;
            }

            public object Value { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return done.WaitOne(0); } }

            public void Complete()
            {
                done.Set();
                if (callback != null)
                {
                    callback(this);
                }
            }
        }
    }

    public enum MessageBoxIcon
    {
        Alert,
        Error,
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
        }
    }

    public class GamerPrivilegeException : Exception
    {
    }
}
