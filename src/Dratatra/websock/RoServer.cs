/*
 * Holds a single RoServer, built by a static field initializer, that owns a RoWSServer on port
 * 10086. It forwards start, stop and running checks to that server and writes a log line for each.
 */
using log4net;
using Dratatra.websock.server;
using SuperSocket.SocketBase;

namespace Dratatra.websock
{
    class RoServer{
        private static readonly ILog logger = LogManager.GetLogger(typeof(RoServer));
        /// <summary>
        /// With a private constructor and this static instance, all callers of Server() share one
        /// server object.
        /// </summary>
        static RoServer server = new RoServer();
        public static RoServer Server()
        {
            return server;
        }
        private RoWSServer rowss;
        private int port = 10086;

        private RoServer(int port = 10086)
        {
            this.port = port;
            this.rowss = new RoWSServer(port);
        }

        public int Port
        {
            get { return port; }
            set { this.port = value; }
        }

        public bool IsRunning()
        {
            return rowss.IsRunning();
        }
        public void StartServer()
        {
            rowss.Start();
            logger.InfoFormat("[RoServer] Server Listen on {0}", Port);
        }

        private void onOpen()
        {
            logger.Info(">>conn open");
        }

        private void onClose()
        {
            logger.Info(">>conn close");
        }

        private void onMessage(string data)
        {
            logger.InfoFormat(">>recv data : " + data);
        }


        public void StopServer()
        {
            rowss.Stop();
            logger.Info("[RoServer] Server Stop");
        }



    }
}
