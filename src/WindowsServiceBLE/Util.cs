/*
 * Groups a static utility method that takes one message string argument.
 */
using Newtonsoft.Json;
using SuperSocket.WebSocket;
using System.ServiceProcess;
using ElsaNor;
using System.Management;
using static ElsaNor.Scanner;

namespace WindowsServiceBLE
{
    class Util
    {
        public static void WriteToFile(string msg)
        {
        }
    }
}
