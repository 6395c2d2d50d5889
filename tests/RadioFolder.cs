/*
 * Builds a throwaway radio for one test. It makes a unique temp folder named in BLE_DEVICES, with
 * pen sub-folders named by hex address that hold name and characteristics files. Helpers wait,
 * with time limits, for queued events or polled conditions. Because the environment variable is
 * process-wide, test parallelization is turned off for the assembly.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Dratatra.websock;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsServiceBLE.Tests
{
    /// <summary>
    /// A BLE_DEVICES folder made for one test, with a sub-folder a pen.
    /// </summary>
    class RadioFolder : IDisposable
    {
        public static readonly Guid[] Characteristics = { RoProfile.CharacteristicCmdReqGuid, RoProfile.CharacteristicCmdRespGuid, RoProfile.CharacteristicNotifyGuid, RoProfile.CharacteristicWritingRealtimeGuid, RoProfile.CharacteristicWritingOfflineGuid };
        /// <summary>
        /// A fresh GUID per instance keeps each test's pens apart from those of other runs.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ble-" + Guid.NewGuid().ToString("N"));

        public RadioFolder()
        {
            Directory.CreateDirectory(Root);
            // Process-wide setting; the radio lists only sub-folders of this path whose names
            // parse as hex.
            Environment.SetEnvironmentVariable("BLE_DEVICES", Root);
        }

        public string AddPen(string address, string name)
        {
            var folder = Path.Combine(Root, address);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "name"), name);
            // One GUID string per line, all five characteristics.
            File.WriteAllLines(Path.Combine(folder, "characteristics"), Characteristics.Select(c => c.ToString()));
            return folder;
        }

        public static T Next<T>(BlockingCollection<T> events)
        {
            T item;
            Assert.True(events.TryTake(out item, 5000), "nothing came in 5 seconds");
            return item;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Up to 50 checks 100 ms apart, about 5 seconds, then one last check decides the
            // assertion.
            for (var i = 0; i < 50 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
