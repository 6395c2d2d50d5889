/*
 * Runs the WebSocket server that pages connect to, and picks one SocketHandler per session by the
 * session's path. The scan path gets a HandleScan and the BLE path a ServiceDispatcher; any other
 * path is closed at once. The handler stays in a map keyed by session from connect until close,
 * and each message is forwarded to the handler found there. The constructor sets up the port and
 * attaches all three session events, so Start only begins listening, and a failed start is only
 * logged.
 */
using log4net;
using SuperSocket.SocketBase;
using SuperSocket.WebSocket;
using System.Collections.Concurrent;

namespace Dratatra.websock.server
{
    /// <summary>
    /// The WebSocket server that pages connect to. Each session gets its own handler, chosen by
    /// the session's path.
    /// </summary>
    class RoWSServer
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(RoWSServer));
        private WebSocketServer wsServer = new WebSocketServer();
        /// <summary>
        /// The connect, message and close callbacks of all sessions share this map and may run at
        /// the same time. An entry exists only between a session's connect and its close.
        /// </summary>
        private ConcurrentDictionary<WebSocketSession, SocketHandler> handlers = new ConcurrentDictionary<WebSocketSession, SocketHandler>();

        public RoWSServer(int port)
        {
            wsServer.Setup(port);
            wsServer.NewSessionConnected += newSessionConnected;
            wsServer.NewMessageReceived += newMessageReceived;
            wsServer.SessionClosed += sessionClosed;
        }

        public void Start()
        {
            if (!wsServer.Start())
            {
                logger.Error("WebSocket server failed to start.");
            }
        }

        public void Stop()
        {
            wsServer.Stop();
        }

        public bool IsRunning()
        {
            return wsServer.State == ServerState.Running;
        }

        private void newSessionConnected(WebSocketSession session)
        {
            SocketHandler handler;
            if (RoUri.UriScan.Equals(session.Path))
            {
                handler = new HandleScan();
            }
            else if (RoUri.UriBle.Equals(session.Path))
            {
                handler = new ServiceDispatcher();
            }
            else
            {
                logger.WarnFormat("No handler for path {0}, session closed.", session.Path);
                session.Close();
                return;
            }
            // The session is attached and the handler registered before OnOpen, so OnOpen may
            // already Send and later messages find the handler.
            handler.Session = session;
            handlers[session] = handler;
            handler.OnOpen();
        }

        private void newMessageReceived(WebSocketSession session, string message)
        {
            SocketHandler handler;
            // A message from a session with no handler, such as one closed for an unknown path, is
            // dropped.
            if (handlers.TryGetValue(session, out handler))
            {
                handler.OnMessage(message);
            }
        }

        /// <summary>
        /// A session that ended on an error reaches its handler's OnError before OnClose.
        /// </summary>
        private void sessionClosed(WebSocketSession session, CloseReason reason)
        {
            SocketHandler handler;
            // TryRemove lets the close reach a handler at most once, and a session that was never
            // registered gets no callbacks.
            if (handlers.TryRemove(session, out handler))
            {
                if (reason == CloseReason.SocketError)
                {
                    handler.OnError();
                }
                handler.OnClose(reason);
            }
        }
    }
}
