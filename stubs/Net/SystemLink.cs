// Stand-in for XNA 3.1: System Link networking, the loopback transport under NetworkSession. A Link is one TCP
// connection on 127.0.0.1 carrying frames: int32 length (little-endian), then a LinkMessage byte and its body. A
// background reader thread hands every frame to the session and, when the connection ends, a Lost message.
// The host listens on the port named by the environment variable XNA_SYSTEMLINK_PORT (default 31000).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Net
{
    enum LinkMessage : byte
    {
        Lost,           // not sent: the connection ended
        Query,          // finder -> host
        Info,           // host -> finder: byte open slots, bool joinable
        Join,           // client -> host: byte count, gamertags
        Welcome,        // host -> client: byte state, byte count, (byte id, gamertag, bool host, bool ready, bool yours)*
        Refuse,         // host -> client: reason
        GamerJoined,    // host -> clients: byte id, gamertag, bool host, bool ready
        GamerLeft,      // host -> clients: byte id
        Ready,          // both ways (the host relays): byte id, bool ready
        ResetReady,     // host -> clients
        StartGame,      // host -> clients
        Data,           // both ways (the host relays): byte sender id, packet bytes
        Bye,            // both ways: the session ends (host) or the client leaves
    }

    class Link
    {
        public const int DefaultPort = 31000;
        const int MaxFrame = 1 << 20;
        const int SendTimeout = 2000;
        const int LingerTime = 1000;

        TcpClient client;
        Socket socket;
        NetworkStream stream;
        object writeLock = new object();
        int closed;

        // Remote gamers that came in over this link (host side).
        public List<NetworkGamer> Gamers = new List<NetworkGamer>();

        Link(TcpClient client)
        {
            this.client = client;
            socket = client.Client;
            client.NoDelay = true;
            client.SendTimeout = SendTimeout;
            stream = client.GetStream();
        }

        public static int Port
        {
            get
            {
                int port;
                string value = Environment.GetEnvironmentVariable("XNA_SYSTEMLINK_PORT");
                if (value != null && int.TryParse(value.Trim(), out port) && port > 0 && port < 65536)
                {
                    return port;
                }
                return DefaultPort;
            }
        }

        public static Link Connect(int port, int timeout)
        {
            TcpClient client = new TcpClient(AddressFamily.InterNetwork);
            try
            {
                if (client.ConnectAsync(IPAddress.Loopback, port).Wait(timeout))
                {
                    return new Link(client);
                }
            }
            catch (AggregateException)
            {
            }
            catch (SocketException)
            {
            }
            client.Close();
            return null;
        }

        // Waits for the next connection; null once the listener is stopped.
        public static Link Accept(TcpListener listener)
        {
            try
            {
                return new Link(listener.AcceptTcpClient());
            }
            catch (SocketException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        // Milliseconds a Read waits for data; 0 waits until the connection ends.
        public int ReceiveTimeout
        {
            set { socket.ReceiveTimeout = value; }
        }

        public bool Send(LinkMessage type, byte[] body)
        {
            byte[] frame = new byte[5 + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 1 + body.Length);
            frame[4] = (byte)type;
            Buffer.BlockCopy(body, 0, frame, 5, body.Length);
            try
            {
                lock (writeLock)
                {
                    stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                Close();
                return false;
            }
        }

        public bool Read(out LinkMessage type, out byte[] body)
        {
            type = LinkMessage.Lost;
            body = null;
            try
            {
                byte[] head = new byte[4];
                stream.ReadExactly(head, 0, 4);
                int length = BinaryPrimitives.ReadInt32LittleEndian(head);
                if (length < 1 || length > MaxFrame)
                {
                    return false;
                }
                byte[] frame = new byte[length];
                stream.ReadExactly(frame, 0, length);
                type = (LinkMessage)frame[0];
                body = new byte[length - 1];
                Buffer.BlockCopy(frame, 1, body, 0, body.Length);
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                return false;
            }
        }

        // Reads frames on a background thread until the connection ends, then delivers Lost.
        public void StartReader(Action<Link, LinkMessage, byte[]> deliver)
        {
            Thread thread = new Thread(() =>
            {
                LinkMessage type;
                byte[] body;
                while (Read(out type, out body))
                {
                    deliver(this, type, body);
                }
                Close();
                deliver(this, LinkMessage.Lost, null);
            });
            thread.IsBackground = true;
            thread.Name = "System Link reader";
            thread.Start();
        }

        // Ends the connection gracefully: what was sent is still delivered; closed when the peer closes or after 1 s.
        public void Finish()
        {
            try
            {
                socket.Shutdown(SocketShutdown.Send);
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
            {
            }
            Task.Delay(LingerTime).ContinueWith(task => Close());
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) == 0)
            {
                client.Close();
            }
        }

        public static byte[] Body(Action<BinaryWriter> write)
        {
            MemoryStream memory = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                write(writer);
            }
            return memory.ToArray();
        }

        public static readonly byte[] Empty = new byte[0];
    }
}
