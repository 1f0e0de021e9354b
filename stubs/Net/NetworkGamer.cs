// Stand-in for XNA 3.1: System Link networking, the gamers, packets and small types of a NetworkSession.
// - A NetworkGamer takes its Gamertag from the SignedInGamer that joined. IsReady is set by a LocalNetworkGamer and
//   reaches the others at their next Update. No voice: HasVoice is false and EnableSendVoice does nothing.
// - LocalNetworkGamer.SendData sends the writer's bytes to every gamer, the sender included, and empties the writer;
//   ReceiveData gives the packets in the order they arrived (at most 4096 wait per gamer; beyond that the oldest go).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal NetworkSession Session;
        internal byte Id;
        internal bool Ready;

        internal NetworkGamer(NetworkSession session, byte id, string gamertag, bool isHost, bool isLocal)
        {
            Session = session;
            Id = id;
            Gamertag = gamertag;
            IsHost = isHost;
            IsLocal = isLocal;
        }

        public bool HasVoice { get { return false; } }
        public bool IsHost { get; private set; }
        public bool IsLocal { get; private set; }

        public bool IsReady { get { return Ready; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        const int MaxWaiting = 4096;

        Queue<KeyValuePair<NetworkGamer, byte[]>> received = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, string gamertag, bool isHost)
            : base(session, id, gamertag, isHost, true)
        {
        }

        // Only a local gamer sets its ready flag; the others see it at their next Update.
        public new bool IsReady
        {
            get { return Ready; }
            set
            {
                if (Ready != value)
                {
                    Ready = value;
                    Session.SendReady(this);
                }
            }
        }

        public bool IsDataAvailable
        {
            get
            {
                lock (received)
                {
                    return received.Count > 0;
                }
            }
        }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        /// <summary>
        /// options is not read, so every packet goes the same way whatever is asked, where XNA's
        /// send options set reliability and ordering.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            data.Flush();
            MemoryStream memory = (MemoryStream)data.BaseStream;
            byte[] packet = memory.ToArray();
            memory.SetLength(0);
            memory.Position = 0;
            Session.SendData(this, packet);
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = new KeyValuePair<NetworkGamer, byte[]>(null, new byte[0]);
            lock (received)
            {
                if (received.Count > 0)
                {
                    packet = received.Dequeue();
                }
            }
            MemoryStream memory = (MemoryStream)data.BaseStream;
            memory.SetLength(0);
            memory.Write(packet.Value, 0, packet.Value.Length);
            memory.Position = 0;
            sender = packet.Key;
            return packet.Value.Length;
        }

        internal void Receive(NetworkGamer sender, byte[] packet)
        {
            lock (received)
            {
                if (received.Count >= MaxWaiting)
                {
                    received.Dequeue();
                }
                received.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, packet));
            }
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
        internal int Port;
        internal List<SignedInGamer> LocalGamers;

        internal AvailableNetworkSession(int port, List<SignedInGamer> localGamers)
        {
            Port = port;
            LocalGamers = localGamers;
        }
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
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        internal InviteAcceptedEventArgs()
        {
        }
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
        HostEndedSession,
        Disconnected,
    }

    public enum SendDataOptions
    {
        InOrder,
    }
}
