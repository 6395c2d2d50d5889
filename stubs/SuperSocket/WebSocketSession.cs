// A small working replacement for SuperSocket.WebSocket 1.6, which no registry here serves: one
// page's connection to the WebSocketServer.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using SuperSocket.SocketBase;

namespace SuperSocket.WebSocket
{
    public class WebSocketSession
    {
        private readonly object sending = new object();
        private readonly System.Net.WebSockets.WebSocket socket;
        private CloseReason? closeReason;

        internal WebSocketSession(string path, System.Net.WebSockets.WebSocket socket)
        {
            Path = path;
            this.socket = socket;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Sends a text message; does nothing once the session is closing or closed.
        /// </summary>
        public void Send(string message)
        {
            lock (sending)
            {
                if (socket.State != WebSocketState.Open)
                {
                    return;
                }
                try
                {
                    socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch (Exception)
                {
                    // A broken connection ends Receive, which reports it.
                }
            }
        }

        public void Close()
        {
            Close(CloseReason.ServerClosing);
        }

        internal void Close(CloseReason reason)
        {
            lock (sending)
            {
                closeReason = closeReason ?? reason;
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                {
                    try
                    {
                        socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
                    }
                    catch (Exception)
                    {
                        // A broken connection ends Receive, which reports it.
                    }
                }
            }
        }

        /// <summary>
        /// Hands each text message on until the session ends, and gives the reason it ended.
        /// </summary>
        internal CloseReason Receive(Action<string> received)
        {
            var buffer = new byte[4096];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
                {
                    var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // The close is answered after the server has reported it.
                        lock (sending)
                        {
                            closeReason = closeReason ?? CloseReason.ClientClosing;
                        }
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            received(Encoding.UTF8.GetString(message.ToArray()));
                        }
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception)
            {
                lock (sending)
                {
                    closeReason = closeReason ?? CloseReason.SocketError;
                }
            }
            return closeReason ?? CloseReason.SocketError;
        }
    }
}
