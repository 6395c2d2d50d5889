/*
 * Runs the built service as its own process under mono-service and checks that it serves pages and
 * shuts down on SIGTERM. Its standard output lines are queued so the test can wait for the listen
 * and stop messages.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Dratatra.websock;
using Xunit;

namespace WindowsServiceBLE.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Discards lines until one contains text; each wait is capped at 5 seconds.
        /// </summary>
        static void WaitForLine(BlockingCollection<string> log, string text)
        {
            while (!RadioFolder.Next(log).Contains(text))
            {
            }
        }

        [Fact]
        public void ServiceRunsTheBridgeUntilSigterm()
        {
            // The in-process server is stopped first so port 10086 is free for the service.
            if (RoServer.Server().IsRunning())
            {
                RoServer.Server().StopServer();
            }
            using (var radio = new RadioFolder())
            {
                radio.AddPen("C88B36CE51C2", "pen");
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WindowsServiceBLE.exe");
                var start = new ProcessStartInfo("mono-service", "--no-daemon " + exe) { UseShellExecute = false, RedirectStandardOutput = true };
                using (var service = Process.Start(start))
                {
                    var log = new BlockingCollection<string>();
                    // Data is null when the stream ends, so it is stored as an empty line.
                    service.OutputDataReceived += (s, e) => log.Add(e.Data ?? "");
                    service.BeginOutputReadLine();
                    try
                    {
                        WaitForLine(log, "[RoServer] Server Listen on 10086");
                        using (var page = new Page(RoUri.UriScan))
                        {
                            page.Send("{\"ServiceType\":\"scan\",\"Action\":\"start\"}");
                            Assert.Contains(page.Take(2), m => (string)m["Action"] == "founded" && (string)m["Device"]["Name"] == "pen");
                        }
                        // Sends SIGTERM, which should make the bridge log its stop and the process
                        // exit within 5 seconds.
                        Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                        WaitForLine(log, "[RoServer] Server Stop");
                        Assert.True(service.WaitForExit(5000));
                    }
                    finally
                    {
                        // Kills a service still running after a failure so it does not keep
                        // holding the port.
                        if (!service.HasExited)
                        {
                            service.Kill();
                        }
                    }
                }
            }
        }
    }
}
