// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.Guide (MonoGame has no GamerServices).
// Trial mode is on unless a test switches SimulateTrialMode off; the marketplace sells nothing and
// messages are only printed; sign-in signs a local profile in; storage devices are folders on disk.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>The system guide: trial mode, marketplace, messages, sign-in and storage selection.</summary>
    public static class Guide
    {
        private static volatile bool mSimulateTrialMode = true;
        private static int mPendingSignIn = -1;

        /// <summary>True while the game is unpaid; only SimulateTrialMode switches it.</summary>
        public static bool IsTrialMode { get { return mSimulateTrialMode; } }

        /// <summary>Trial mode switch (true by default); only a test sets it.</summary>
        public static bool SimulateTrialMode
        {
            get { return mSimulateTrialMode; }
            set { mSimulateTrialMode = value; }
        }

        /// <summary>True while a sign-in asked for is not yet done.</summary>
        public static bool IsVisible { get { return mPendingSignIn >= 0; } }

        /// <summary>The marketplace sells nothing here: says so, and the game stays in trial mode.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace (" + player + "): nothing is sold here; the game stays in trial mode.");
        }

        /// <summary>Sends nothing: prints the message.</summary>
        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            SignedInGamer sender = Gamer.SignedInGamers[player];
            string to = recipients == null ? "(friends to choose)" : string.Join(", ", recipients.Select(g => g.Gamertag));
            Console.WriteLine("Message from " + (sender != null ? sender.Gamertag : player.ToString()) + " to " + to + ": " + text);
        }

        /// <summary>Asks to sign the local profile in on the controller whose START is pressed (else
        /// PlayerIndex.One); GamerServicesComponent.Update signs it in.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            PlayerIndex index = PlayerIndex.One;
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (GamePad.GetState(i).Buttons.Start == ButtonState.Pressed)
                {
                    index = i;
                    break;
                }
            }
            Interlocked.Exchange(ref mPendingSignIn, (int)index);
        }

        /// <summary>Takes the pending sign-in request (for GamerServicesComponent).</summary>
        internal static PlayerIndex? takePendingSignIn()
        {
            int index = Interlocked.Exchange(ref mPendingSignIn, -1);
            return index < 0 ? null : (PlayerIndex)index;
        }

        /// <summary>Chooses the shared storage device (completes at once).</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return complete(new StorageDevice(null), callback, state);
        }

        /// <summary>Chooses the storage device of the player's profile (completes at once).</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            return complete(new StorageDevice(gamer != null ? gamer.Gamertag : GamerServicesComponent.Gamertag), callback, state);
        }

        /// <summary>The device chosen by the selector.</summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((SelectorResult)result).Device;
        }

        private static IAsyncResult complete(StorageDevice device, AsyncCallback callback, object state)
        {
            SelectorResult result = new SelectorResult { Device = device, AsyncState = state };
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        private class SelectorResult : IAsyncResult
        {
            private static readonly ManualResetEvent DONE = new ManualResetEvent(true);

            public StorageDevice Device;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return DONE; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    /// <summary>Presence modes the game shows (a few of XNA's).</summary>
    public enum GamerPresenceMode { None, AtMenu, TutorialMode, PuzzleMode, FreePlay }
}
