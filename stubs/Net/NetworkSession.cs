// Stand-in for XNA 3.1: System Link networking, a small working replacement over the loopback interface, so that two
// copies of the program on one machine find and play each other.
// - Create hosts a session: it listens on 127.0.0.1, port XNA_SYSTEMLINK_PORT (default 31000), and throws
//   InvalidOperationException when the port is taken. Find asks that port (short timeouts) and lists the session if
//   it is in its lobby with a free slot (0 or 1 session); Join joins it, and throws when the host refuses (full,
//   playing) or does not answer. maxGamers is honoured; private slots are accepted but, with no invites, unused.
// - The host is the hub (see SystemLink.cs): clients talk only to it and it relays between them. Background reader
//   threads only queue what arrives; Update applies it on the calling thread: gamer lists, ready flags, state,
//   received packets, and raises GamerJoined (also for the gamers present at Create/Join) and SessionEnded.
// - The host's StartGame makes the session Playing at everyone's next Update. Disposing the host ends the session
//   for the clients (SessionEnded, HostEndedSession; Disconnected if the host vanished); a client that disposes or
//   dies leaves the host's gamer lists. After Dispose the session does nothing.
// - Xbox LIVE is not there: JoinInvited throws InvalidOperationException and InviteAccepted is never raised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSession : IDisposable
    {
        const int ConnectTimeout = 500;
        const int QueryTimeout = 1000;
        const int JoinTimeout = 5000;
        const int MaxAppliedPerUpdate = 4096;

        // Nobody is ever invited here, so the handlers are not even kept.
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted { add { } remove { } }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        class Incoming
        {
            public Link From;           // null: raised by this session itself
            public LinkMessage Type;
            public byte[] Body;
            public NetworkGamer Gamer;
        }

        // Guarded by sync: the queue, the links and disposed. The gamer lists belong to the thread calling Update.
        object sync = new object();
        Queue<Incoming> queue = new Queue<Incoming>();
        List<Link> links = new List<Link>();
        bool disposed;

        List<NetworkGamer> all = new List<NetworkGamer>();
        List<LocalNetworkGamer> local = new List<LocalNetworkGamer>();
        List<NetworkGamer> remote = new List<NetworkGamer>();
        TcpListener listener;
        int maxGamers;
        int nextId;
        bool starting;
        volatile int openSlots;         // read by the accept thread to answer Find
        volatile bool joinable;

        NetworkSession(bool isHost, int maxGamers)
        {
            IsHost = isHost;
            this.maxGamers = maxGamers;
            SessionState = NetworkSessionState.Lobby;
            AllGamers = new GamerCollection<NetworkGamer>(all);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(local);
            RemoteGamers = new GamerCollection<NetworkGamer>(remote);
        }

        /// <summary>
        /// Create ignores sessionType and sessionProperties. Every type, Local included, gives this
        /// loopback session, whereas XNA keeps a Local session off the network and stores the
        /// properties for Find to match. maxGamers is not range-checked here; XNA rejects values
        /// outside 2 to 31 with ArgumentOutOfRangeException.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            int port = Link.Port;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                throw new InvalidOperationException("System Link: cannot host, port " + port + " of 127.0.0.1 is in use.", e);
            }
            NetworkSession session = new NetworkSession(true, maxGamers);
            session.listener = listener;
            foreach (SignedInGamer gamer in gamers)
            {
                session.AddLocal(new LocalNetworkGamer(session, (byte)session.nextId, gamer.Gamertag, session.nextId == 0));
                session.nextId++;
            }
            session.UpdateOpenSlots();
            Thread accept = new Thread(session.AcceptLoop);
            accept.IsBackground = true;
            accept.Name = "System Link host";
            accept.Start();
            return session;
        }

        /// <summary>
        /// sessionType and searchProperties are ignored, unlike XNA, which matches on both, so any
        /// search finds the one loopback host whatever its type or properties. localGamers only
        /// sets how many free slots are needed: with 2 local gamers, the host must report at least
        /// 2 open slots and be joinable.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            int port = Link.Port;
            Link link = Link.Connect(port, ConnectTimeout);
            if (link != null)
            {
                link.ReceiveTimeout = QueryTimeout;
                LinkMessage type;
                byte[] body;
                if (link.Send(LinkMessage.Query, Link.Empty) && link.Read(out type, out body) && type == LinkMessage.Info && body.Length == 2)
                {
                    if (body[0] >= gamers.Count && body[1] != 0)
                    {
                        found.Add(new AvailableNetworkSession(port, gamers));
                    }
                }
                link.Close();
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>
        /// A failed join throws InvalidOperationException here, whereas XNA throws
        /// NetworkSessionJoinException carrying a NetworkSessionJoinError such as SessionFull,
        /// SessionNotJoinable or SessionNotFound, so code that catches that type does not see these
        /// failures.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            Link link = Link.Connect(availableSession.Port, ConnectTimeout);
            if (link == null)
            {
                throw new InvalidOperationException("System Link: the session is no longer available.");
            }
            bool joined = false;
            try
            {
                link.ReceiveTimeout = JoinTimeout;
                List<SignedInGamer> gamers = availableSession.LocalGamers;
                LinkMessage type = LinkMessage.Lost;
                byte[] body = null;
                byte[] join = Link.Body(w =>
                {
                    w.Write((byte)gamers.Count);
                    foreach (SignedInGamer gamer in gamers)
                    {
                        w.Write(gamer.Gamertag);
                    }
                });
                if (!link.Send(LinkMessage.Join, join) || !link.Read(out type, out body))
                {
                    throw new InvalidOperationException("System Link: the host did not answer.");
                }
                BinaryReader reader = new BinaryReader(new MemoryStream(body));
                if (type == LinkMessage.Refuse)
                {
                    throw new InvalidOperationException("System Link: " + reader.ReadString());
                }
                if (type != LinkMessage.Welcome)
                {
                    throw new InvalidOperationException("System Link: the host answered something else.");
                }
                NetworkSession session = new NetworkSession(false, 0);
                session.SessionState = (NetworkSessionState)reader.ReadByte();
                for (int count = reader.ReadByte(); count > 0; count--)
                {
                    byte id = reader.ReadByte();
                    string gamertag = reader.ReadString();
                    bool isHost = reader.ReadBoolean();
                    bool ready = reader.ReadBoolean();
                    NetworkGamer gamer;
                    if (reader.ReadBoolean())
                    {
                        gamer = new LocalNetworkGamer(session, id, gamertag, isHost);
                        session.AddLocal((LocalNetworkGamer)gamer);
                    }
                    else
                    {
                        gamer = new NetworkGamer(session, id, gamertag, isHost, false);
                        session.AddRemote(gamer);
                    }
                    gamer.Ready = ready;
                }
                link.ReceiveTimeout = 0;
                session.links.Add(link);
                link.StartReader(session.Enqueue);
                joined = true;
                return session;
            }
            catch (IOException e)
            {
                throw new InvalidOperationException("System Link: the host's answer is broken.", e);
            }
            finally
            {
                if (!joined)
                {
                    link.Close();
                }
            }
        }

        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new InvalidOperationException("There is no Xbox LIVE here, so there is no invitation to accept.");
        }

        public bool IsHost { get; private set; }
        public NetworkSessionState SessionState { get; private set; }
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public void Update()
        {
            for (int applied = 0; applied < MaxAppliedPerUpdate; applied++)
            {
                Incoming message;
                lock (sync)
                {
                    if (disposed || queue.Count == 0)
                    {
                        return;
                    }
                    message = queue.Dequeue();
                }
                if (message.From == null)
                {
                    ApplyOwn(message);
                }
                else
                {
                    try
                    {
                        if (message.Type != LinkMessage.Join && !IsLinked(message.From))
                        {
                            message.From.Close();   // a peer already dropped or ended: what it still sends is late
                        }
                        else if (IsHost)
                        {
                            ApplyAtHost(message);
                        }
                        else
                        {
                            ApplyAtClient(message);
                        }
                    }
                    catch (IOException)
                    {
                        message.From.Close();   // a broken message: drop the peer (its reader reports it lost)
                    }
                }
            }
        }

        /// <summary>
        /// Nothing raises a GameStarted event, unlike XNA, which raises one when the game starts,
        /// so a game must watch SessionState becoming Playing after a later Update.
        /// </summary>
        public void StartGame()
        {
            if (!IsHost)
            {
                throw new InvalidOperationException("Only the host can start the game.");
            }
            if (SessionState != NetworkSessionState.Lobby || starting)
            {
                throw new InvalidOperationException("The game has already started.");
            }
            starting = true;
            UpdateOpenSlots();
            SendToLinks(null, LinkMessage.StartGame, Link.Empty);
            Enqueue(new Incoming { Type = LinkMessage.StartGame });
        }

        public void ResetReady()
        {
            if (!IsHost)
            {
                throw new InvalidOperationException("Only the host can reset the ready flags.");
            }
            foreach (NetworkGamer gamer in all)
            {
                gamer.Ready = false;
            }
            SendToLinks(null, LinkMessage.ResetReady, Link.Empty);
        }

        public void Dispose()
        {
            List<Link> ending;
            lock (sync)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                ending = new List<Link>(links);
                foreach (Incoming message in queue)
                {
                    if (message.From != null && !ending.Contains(message.From))
                    {
                        ending.Add(message.From);
                    }
                }
                queue.Clear();
                links.Clear();
            }
            if (listener != null)
            {
                listener.Stop();
            }
            foreach (Link link in ending)
            {
                link.Send(LinkMessage.Bye, Link.Empty);
                link.Finish();
            }
            joinable = false;
            SessionState = NetworkSessionState.Ended;
        }

        // Called by a local gamer whose ready flag changed.
        internal void SendReady(NetworkGamer gamer)
        {
            SendToLinks(null, LinkMessage.Ready, new byte[] { gamer.Id, (byte)(gamer.Ready ? 1 : 0) });
        }

        // Called by LocalNetworkGamer.SendData: to every local gamer at once, and over the links.
        internal void SendData(LocalNetworkGamer sender, byte[] packet)
        {
            if (IsDisposed)
            {
                return;
            }
            Deliver(sender, packet);
            byte[] body = new byte[1 + packet.Length];
            body[0] = sender.Id;
            Buffer.BlockCopy(packet, 0, body, 1, packet.Length);
            SendToLinks(null, LinkMessage.Data, body);
        }

        bool IsLinked(Link link)
        {
            lock (sync)
            {
                return links.Contains(link);
            }
        }

        bool IsDisposed
        {
            get
            {
                lock (sync)
                {
                    return disposed;
                }
            }
        }

        void AddLocal(LocalNetworkGamer gamer)
        {
            all.Add(gamer);
            local.Add(gamer);
            Enqueue(new Incoming { Type = LinkMessage.GamerJoined, Gamer = gamer });
        }

        void AddRemote(NetworkGamer gamer)
        {
            all.Add(gamer);
            remote.Add(gamer);
            Enqueue(new Incoming { Type = LinkMessage.GamerJoined, Gamer = gamer });
        }

        /// <summary>
        /// Gamers leave without any event, since this stub declares no GamerLeft event; XNA raises
        /// GamerLeft for each gamer that leaves.
        /// </summary>
        void RemoveRemote(NetworkGamer gamer)
        {
            all.Remove(gamer);
            remote.Remove(gamer);
        }

        void UpdateOpenSlots()
        {
            openSlots = maxGamers - all.Count;
            joinable = SessionState == NetworkSessionState.Lobby && !starting;
        }

        // False once disposed: the message is dropped (a reader still drains its link until the peer closes it).
        bool Enqueue(Incoming message)
        {
            lock (sync)
            {
                if (!disposed)
                {
                    queue.Enqueue(message);
                }
                return !disposed;
            }
        }

        // Reader threads deliver here.
        void Enqueue(Link from, LinkMessage type, byte[] body)
        {
            Enqueue(new Incoming { From = from, Type = type, Body = body });
        }

        void SendToLinks(Link except, LinkMessage type, byte[] body)
        {
            Link[] targets;
            lock (sync)
            {
                targets = links.ToArray();
            }
            foreach (Link link in targets)
            {
                if (link != except)
                {
                    link.Send(type, body);
                }
            }
        }

        void Deliver(NetworkGamer sender, byte[] packet)
        {
            foreach (LocalNetworkGamer gamer in local)
            {
                gamer.Receive(sender, packet);
            }
        }

        static NetworkGamer FindGamer(List<NetworkGamer> gamers, byte id)
        {
            foreach (NetworkGamer gamer in gamers)
            {
                if (gamer.Id == id)
                {
                    return gamer;
                }
            }
            return null;
        }

        // The host's accept thread: answers Find at once; a Join is queued for Update, which accepts or refuses it.
        // Runs until Dispose stops the listener; each connection gets at most QueryTimeout to say what it wants.
        void AcceptLoop()
        {
            while (!IsDisposed)
            {
                Link link = Link.Accept(listener);
                if (link == null)
                {
                    return;
                }
                link.ReceiveTimeout = QueryTimeout;
                LinkMessage type;
                byte[] body;
                if (!link.Read(out type, out body))
                {
                    link.Close();
                }
                else if (type == LinkMessage.Query)
                {
                    link.Send(LinkMessage.Info, new byte[] { (byte)Math.Max(0, openSlots), (byte)(joinable ? 1 : 0) });
                    link.Finish();
                }
                else if (type == LinkMessage.Join)
                {
                    link.ReceiveTimeout = 0;
                    if (Enqueue(new Incoming { From = link, Type = type, Body = body }))
                    {
                        link.StartReader(Enqueue);
                    }
                    else
                    {
                        link.Close();
                    }
                }
                else
                {
                    link.Close();
                }
            }
        }

        void ApplyOwn(Incoming message)
        {
            if (message.Type == LinkMessage.GamerJoined)
            {
                EventHandler<GamerJoinedEventArgs> handler = GamerJoined;
                if (handler != null)
                {
                    handler(this, new GamerJoinedEventArgs(message.Gamer));
                }
            }
            else if (message.Type == LinkMessage.StartGame)
            {
                SessionState = NetworkSessionState.Playing;
                UpdateOpenSlots();
            }
        }

        void ApplyAtHost(Incoming message)
        {
            Link from = message.From;
            NetworkGamer gamer;
            switch (message.Type)
            {
                case LinkMessage.Join:
                    AcceptJoin(from, new BinaryReader(new MemoryStream(message.Body)));
                    break;
                case LinkMessage.Ready:
                    gamer = message.Body.Length == 2 ? FindGamer(from.Gamers, message.Body[0]) : null;
                    if (gamer != null)
                    {
                        gamer.Ready = message.Body[1] != 0;
                        SendToLinks(from, LinkMessage.Ready, message.Body);
                    }
                    break;
                case LinkMessage.Data:
                    gamer = message.Body.Length > 0 ? FindGamer(from.Gamers, message.Body[0]) : null;
                    if (gamer != null)
                    {
                        Deliver(gamer, PacketOf(message.Body));
                        SendToLinks(from, LinkMessage.Data, message.Body);
                    }
                    break;
                case LinkMessage.Bye:
                case LinkMessage.Lost:
                    DropClient(from);
                    break;
            }
        }

        void AcceptJoin(Link from, BinaryReader reader)
        {
            List<string> gamertags = new List<string>();
            for (int count = reader.ReadByte(); count > 0; count--)
            {
                gamertags.Add(reader.ReadString());
            }
            string refusal = null;
            if (SessionState != NetworkSessionState.Lobby || starting)
            {
                refusal = "the game has already started.";
            }
            else if (gamertags.Count == 0 || all.Count + gamertags.Count > maxGamers || nextId + gamertags.Count > 256)
            {
                refusal = "the session is full.";
            }
            if (refusal == null)
            {
                lock (sync)
                {
                    if (!disposed)
                    {
                        links.Add(from);
                    }
                    else
                    {
                        refusal = "the session has ended.";
                    }
                }
            }
            if (refusal != null)
            {
                from.Send(LinkMessage.Refuse, Link.Body(w => w.Write(refusal)));
                from.Finish();
                return;
            }
            foreach (string gamertag in gamertags)
            {
                NetworkGamer gamer = new NetworkGamer(this, (byte)nextId++, gamertag, false, false);
                from.Gamers.Add(gamer);
                SendToLinks(from, LinkMessage.GamerJoined, Link.Body(w => WriteGamer(w, gamer)));
                AddRemote(gamer);
            }
            UpdateOpenSlots();
            from.Send(LinkMessage.Welcome, Link.Body(w =>
            {
                w.Write((byte)SessionState);
                w.Write((byte)all.Count);
                foreach (NetworkGamer gamer in all)
                {
                    WriteGamer(w, gamer);
                    w.Write(from.Gamers.Contains(gamer));
                }
            }));
        }

        static void WriteGamer(BinaryWriter writer, NetworkGamer gamer)
        {
            writer.Write(gamer.Id);
            writer.Write(gamer.Gamertag);
            writer.Write(gamer.IsHost);
            writer.Write(gamer.Ready);
        }

        void DropClient(Link from)
        {
            bool known;
            lock (sync)
            {
                known = links.Remove(from);
            }
            from.Close();
            if (!known)
            {
                return;
            }
            foreach (NetworkGamer gamer in from.Gamers)
            {
                RemoveRemote(gamer);
                SendToLinks(null, LinkMessage.GamerLeft, new byte[] { gamer.Id });
            }
            UpdateOpenSlots();
        }

        void ApplyAtClient(Incoming message)
        {
            byte[] body = message.Body;
            NetworkGamer gamer = body != null && body.Length > 0 ? FindGamer(all, body[0]) : null;
            switch (message.Type)
            {
                case LinkMessage.GamerJoined:
                    BinaryReader reader = new BinaryReader(new MemoryStream(body));
                    gamer = new NetworkGamer(this, reader.ReadByte(), reader.ReadString(), reader.ReadBoolean(), false);
                    gamer.Ready = reader.ReadBoolean();
                    AddRemote(gamer);
                    break;
                case LinkMessage.GamerLeft:
                    if (gamer != null && !gamer.IsLocal)
                    {
                        RemoveRemote(gamer);
                    }
                    break;
                case LinkMessage.Ready:
                    if (gamer != null && body.Length == 2)
                    {
                        gamer.Ready = body[1] != 0;
                    }
                    break;
                case LinkMessage.ResetReady:
                    foreach (NetworkGamer each in all)
                    {
                        each.Ready = false;
                    }
                    break;
                case LinkMessage.StartGame:
                    SessionState = NetworkSessionState.Playing;
                    break;
                case LinkMessage.Data:
                    if (gamer != null)
                    {
                        Deliver(gamer, PacketOf(body));
                    }
                    break;
                case LinkMessage.Bye:
                    End(message.From, NetworkSessionEndReason.HostEndedSession);
                    break;
                case LinkMessage.Lost:
                    End(message.From, NetworkSessionEndReason.Disconnected);
                    break;
            }
        }

        // The client's session ends: the host and the other remote gamers leave, then SessionEnded is raised.
        void End(Link host, NetworkSessionEndReason reason)
        {
            lock (sync)
            {
                links.Clear();
                queue.Clear();   // what the host sent came before this, nothing after
            }
            host.Close();
            all.RemoveAll(gamer => !gamer.IsLocal);
            remote.Clear();
            SessionState = NetworkSessionState.Ended;
            EventHandler<NetworkSessionEndedEventArgs> handler = SessionEnded;
            if (handler != null)
            {
                handler(this, new NetworkSessionEndedEventArgs(reason));
            }
        }

        static byte[] PacketOf(byte[] body)
        {
            byte[] packet = new byte[body.Length - 1];
            Buffer.BlockCopy(body, 1, packet, 0, packet.Length);
            return packet;
        }
    }
}
