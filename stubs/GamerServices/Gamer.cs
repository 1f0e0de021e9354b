// Stand-in for XNA 3.1: gamers and sign-in (Xbox LIVE, plain stand-in). Profiles are local, a plain gamertag per
// pad; each is signed in to LIVE, and none has friends or gets invites.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Gamertag = "Player" + ((int)playerIndex + 1);
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get { return true; } }

        public FriendCollection GetFriends()
        {
            return new FriendCollection();
        }
    }

    public class SignedInGamerCollection : Collection<SignedInGamer>
    {
        internal void SignIn(PlayerIndex playerIndex)
        {
            lock (this)
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == playerIndex)
                    {
                        return;
                    }
                }
                Add(new SignedInGamer(playerIndex));
            }
        }
    }

    public class FriendCollection : Collection<Gamer>
    {
    }
}
