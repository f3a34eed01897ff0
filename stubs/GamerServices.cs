/*
 * Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (sign-in, profiles, trial and
 * marketplace), which MonoGame does not have. It is not a rebuilt sign-in or purchase service:
 * one local, offline profile named after the OS user can be signed in as player one, and the game
 * always runs as a trial that cannot be bought here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // Always trial: nothing in the game changes this.
        private static bool s_IsTrialMode = true;

        public static bool IsTrialMode { get { return s_IsTrialMode; } }

        public static bool IsVisible { get { return false; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (onlineOnly || Gamer.SignedInGamers[PlayerIndex.One] != null)
                return;
            SignedInGamer gamer = new SignedInGamer(Environment.UserName, PlayerIndex.One);
            Gamer.SignedInGamers.Add(gamer);
            SignedInGamer.OnSignedIn(gamer);
        }

        /// <summary>
        /// There is no marketplace: the local profile may not purchase, so nothing is sold.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly List<SignedInGamer> m_Gamers = new List<SignedInGamer>();

        public SignedInGamer this[PlayerIndex index]
        {
            get { return m_Gamers.Find(gamer => gamer.PlayerIndex == index); }
        }

        internal void Add(SignedInGamer gamer) { m_Gamers.Add(gamer); }

        public IEnumerator<SignedInGamer> GetEnumerator() { return m_Gamers.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GameDefaults
    {
        public bool InvertYAxis { get { return false; } }
        public bool MoveWithRightThumbStick { get { return false; } }
    }

    public class GamerPrivileges
    {
        // A local profile is not an online one.
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }
        public GameDefaults GameDefaults { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
            GameDefaults = new GameDefaults();
            Privileges = new GamerPrivileges();
        }

        internal static void OnSignedIn(SignedInGamer gamer)
        {
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
        }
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

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
