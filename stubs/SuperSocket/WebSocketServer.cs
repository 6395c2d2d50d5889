// A small working replacement for SuperSocket.WebSocket 1.6, which no registry here serves: a
// WebSocket server that listens on TCP, answers the HTTP upgrade handshake itself and hands the
// frames to System.Net.WebSockets.WebSocketProtocol.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SuperSocket.SocketBase;

namespace SuperSocket.WebSocket
{
    public class WebSocketServer
    {
        private int port;
        private TcpListener listener;
        private readonly ConcurrentDictionary<WebSocketSession, bool> sessions = new ConcurrentDictionary<WebSocketSession, bool>();

        public ServerState State { get; private set; }
        public event SessionHandler<WebSocketSession> NewSessionConnected;
        public event SessionHandler<WebSocketSession, string> NewMessageReceived;
        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        /// <summary>
        /// Only the port is kept, and true is always returned. The real SuperSocket Setup builds
        /// its server configuration and returns false when that fails.
        /// </summary>
        public bool Setup(int port)
        {
            this.port = port;
            return true;
        }

        /// <summary>
        /// Listens on every address at the port set up; false when the port cannot be had.
        /// </summary>
        public bool Start()
        {
            listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            State = ServerState.Running;
            new Thread(accept) { IsBackground = true }.Start(listener);
            return true;
        }

        /// <summary>
        /// Stops listening and closes every session, which then reports ServerShutdown.
        /// </summary>
        public void Stop()
        {
            State = ServerState.NotStarted;
            listener?.Stop();
            foreach (var session in sessions.Keys)
            {
                session.Close(CloseReason.ServerShutdown);
            }
        }

        private void accept(object listening)
        {
            try
            {
                while (true)
                {
                    var client = ((TcpListener)listening).AcceptTcpClient();
                    // Each client gets its own thread, which stays blocked in the handshake and
                    // then in Receive until the session ends. SuperSocket serves sessions through
                    // asynchronous socket events instead.
                    new Thread(delegate () { serve(client); }) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stop closed the listener.
            }
        }

        private void serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var path = handshake(stream);
                if (path == null)
                {
                    return;
                }
                var session = new WebSocketSession(path, WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30)));
                sessions[session] = true;
                NewSessionConnected?.Invoke(session);
                var reason = session.Receive(message => NewMessageReceived?.Invoke(session, message));
                bool removed;
                sessions.TryRemove(session, out removed);
                SessionClosed?.Invoke(session, reason);
                session.Close(reason);
            }
        }

        /// <summary>
        /// Reads the HTTP upgrade request and accepts it; gives its path, or null when it is not a
        /// WebSocket request.
        /// </summary>
        private static string handshake(Stream stream)
        {
            var head = new StringBuilder();
            while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.Append((char)b);
            }
            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var request = lines[0].Split(' ');
            string key = null;
            foreach (var line in lines)
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                {
                    key = line.Substring(18).Trim();
                }
            }
            if (request.Length < 3 || request[0] != "GET" || key == null)
            {
                return null;
            }
            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            }
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(response, 0, response.Length);
            return request[1];
        }
    }
}
