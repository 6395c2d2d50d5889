/*
 * Acts as a browser page for the tests: it opens a WebSocket to the bridge at a path, sends JSON
 * text frames and reads JSON messages, blocking on each call.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WindowsServiceBLE.Tests
{
    /// <summary>
    /// A page's WebSocket connection to the bridge on port 10086.
    /// </summary>
    class Page : IDisposable
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();

        public Page(string path)
        {
            // Blocks until the handshake is done; 10086 is the port the service logs when it
            // listens.
            socket.ConnectAsync(new Uri("ws://127.0.0.1:10086" + path), CancellationToken.None).Wait();
        }

        public void Send(string json)
        {
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        /// <summary>
        /// The next count messages, in the order they came.
        /// </summary>
        public List<JObject> Take(int count)
        {
            var messages = new List<JObject>();
            var buffer = new byte[8192];
            // Each receive is parsed as one whole message, so a message must fit the 8192-byte
            // buffer.
            while (messages.Count < count)
            {
                var received = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                // Fails the test after 5 seconds of silence instead of hanging.
                Assert.True(received.Wait(5000), "no message in 5 seconds");
                messages.Add(JObject.Parse(Encoding.UTF8.GetString(buffer, 0, received.Result.Count)));
            }
            return messages;
        }

        public JObject Next()
        {
            return Take(1)[0];
        }

        public void Dispose()
        {
            // Waits at most 5 seconds for the close handshake, so a dead server cannot hang
            // disposal.
            socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(5000);
        }
    }
}
