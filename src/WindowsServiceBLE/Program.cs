using System.ServiceProcess;
using Dratatra.websock;

namespace WindowsServiceBLE
{
    static class Program
    {
        /// <summary>
        /// Runs the bridge as a Windows service, logging to the console.
        /// </summary>
        static void Main()
        {
            log4net.Config.BasicConfigurator.Configure();
            ServiceBase.Run(new BLEService());
        }
    }

    /// <summary>
    /// Starts the Dratatra server with the service and stops it with the service.
    /// </summary>
    class BLEService : ServiceBase
    {
        protected override void OnStart(string[] args)
        {
            RoServer.Server().StartServer();
        }

        protected override void OnStop()
        {
            RoServer.Server().StopServer();
        }
    }
}
