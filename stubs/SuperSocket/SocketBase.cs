// A small working replacement for SuperSocket.WebSocket 1.6, which no registry here serves: the
// members of SuperSocket.SocketBase that Dratatra uses.
namespace SuperSocket.SocketBase
{
    public enum CloseReason
    {
        ServerShutdown,
        ClientClosing,
        ServerClosing,
        SocketError,
    }

    public enum ServerState
    {
        NotStarted,
        Running,
    }

    public delegate void SessionHandler<TAppSession>(TAppSession session);

    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);
}
