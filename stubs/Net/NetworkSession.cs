// Stand-in for XNA 3.1: System Link networking (the members the game calls).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSession : IDisposable
    {
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSession()
        {
        }

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            throw new NotSupportedException();
        }

        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            throw new NotSupportedException();
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            throw new NotSupportedException();
        }

        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new NotSupportedException();
        }

        public bool IsHost { get; private set; }
        public NetworkSessionState SessionState { get; private set; }
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public void Update()
        {
        }

        public void StartGame()
        {
        }

        public void ResetReady()
        {
        }

        public void Dispose()
        {
        }
    }

    public class NetworkGamer : Gamer
    {
        public bool HasVoice { get { return false; } }
        public bool IsHost { get; internal set; }
        public bool IsLocal { get; internal set; }
        public bool IsReady { get; set; }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        public bool IsDataAvailable { get { return false; } }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        public void SendData(PacketWriter data, SendDataOptions options)
        {
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            sender = null;
            return 0;
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers) : base(gamers)
        {
        }
    }

    public class AvailableNetworkSession
    {
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }

    public class NetworkSessionProperties
    {
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }

        public int Length { get { return (int)BaseStream.Length; } }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public NetworkGamer Gamer { get; internal set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndReason EndReason { get; internal set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
    }

    public enum NetworkSessionType
    {
        SystemLink,
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended,
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        Disconnected,
    }

    public enum SendDataOptions
    {
        InOrder,
    }
}
