using SuperSocket.SocketBase;
using SuperSocket.WebSocket;

namespace Dratatra.websock.server
{
    /// <summary>
    /// Handles one page's connection: RoWSServer hands it the events of its own session.
    /// </summary>
    public abstract class SocketHandler
    {
        internal WebSocketSession Session;

        public abstract void OnOpen();
        public abstract void OnMessage(string data);
        public abstract void OnClose(CloseReason reason);
        public abstract void OnError();

        /// <summary>
        /// Sends to this handler's own session; does nothing once it has closed.
        /// </summary>
        public void Send(string data)
        {
            Session.Send(data);
        }
    }
}
