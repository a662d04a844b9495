// Stand-in for XNA 3.1's gamer types of Microsoft.Xna.Framework.GamerServices (MonoGame has none):
// a local profile, its gamertag from the environment variable TANGRAM_GAMERTAG (default "Player"),
// privileges that allow purchase and messages, the presence the game sets and a blank gamer picture.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>A gamer profile.</summary>
    public class Gamer
    {
        private static readonly SignedInGamerCollection mSignedInGamers = new SignedInGamerCollection();

        /// <summary>The profile's name.</summary>
        public string Gamertag { get; protected set; }

        /// <summary>The profiles signed in on the local controllers.</summary>
        public static SignedInGamerCollection SignedInGamers { get { return mSignedInGamers; } }
    }

    /// <summary>A profile signed in on a controller.</summary>
    public class SignedInGamer : Gamer
    {
        /// <summary>Raised when a profile signs in (from GamerServicesComponent.Update).</summary>
        public static event EventHandler<SignedInEventArgs> SignedIn;
        /// <summary>Raised when a profile signs out (from GamerServicesComponent.Update).</summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
            Presence = new GamerPresence();
        }

        /// <summary>The controller the profile is signed in on.</summary>
        public PlayerIndex PlayerIndex { get; private set; }
        /// <summary>What the profile may do: purchase and messages are allowed.</summary>
        public GamerPrivileges Privileges { get; private set; }
        /// <summary>What the profile is doing, as the game sets it.</summary>
        public GamerPresence Presence { get; private set; }

        /// <summary>The profile's picture and details.</summary>
        public GamerProfile GetProfile()
        {
            return new GamerProfile(GamerServicesComponent.BlankPicture);
        }

        internal static void raiseSignedIn(SignedInGamer gamer)
        {
            if (SignedIn != null) SignedIn(null, new SignedInEventArgs(gamer));
        }

        internal static void raiseSignedOut(SignedInGamer gamer)
        {
            if (SignedOut != null) SignedOut(null, new SignedOutEventArgs(gamer));
        }
    }

    /// <summary>The signed-in profiles, by controller.</summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private volatile SignedInGamer[] mGamers = new SignedInGamer[0];

        /// <summary>The profile signed in on the controller, or null.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return mGamers.FirstOrDefault(g => g.PlayerIndex == index); }
        }

        /// <summary>Number of signed-in profiles.</summary>
        public int Count { get { return mGamers.Length; } }

        internal void add(SignedInGamer gamer) { mGamers = mGamers.Append(gamer).ToArray(); }
        internal void remove(SignedInGamer gamer) { mGamers = mGamers.Where(g => g != gamer).ToArray(); }

        public IEnumerator<SignedInGamer> GetEnumerator() { return ((IEnumerable<SignedInGamer>)mGamers).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Privilege levels.</summary>
    public enum GamerPrivilegeSetting { Blocked, FriendsOnly, Everyone }

    /// <summary>What a profile may do: the local profile may purchase and send messages.</summary>
    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
        public GamerPrivilegeSetting AllowCommunication { get { return GamerPrivilegeSetting.Everyone; } }
    }

    /// <summary>What a profile is doing; keeps what the game sets.</summary>
    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    /// <summary>A profile's details: its picture (a blank placeholder).</summary>
    public class GamerProfile
    {
        internal GamerProfile(Texture2D picture) { GamerPicture = picture; }

        public Texture2D GamerPicture { get; private set; }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }
}
