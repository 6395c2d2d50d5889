/*
 * Checks the Scanner alone, without the bridge. After a pen is found, rewriting its name file
 * should raise updated with the new name, and deleting its folder should raise removed. Each event
 * is queued and awaited with a 5-second limit.
 */
using System.Collections.Concurrent;
using System.IO;
using ElsaNor;
using Xunit;

namespace WindowsServiceBLE.Tests
{
    public class ElsaNorTests
    {
        [Fact]
        public void ScannerReportsUpdatedAndRemovedPeripherals()
        {
            using (var radio = new RadioFolder())
            {
                var pen = radio.AddPen("C8FD19A0B1C2", "pen");
                var events = new BlockingCollection<string>();
                var scanner = new Scanner();
                scanner.ScanHandlerFounded += (s, device) => events.Add("found " + device.Name);
                scanner.ScanHandlerUpdated += (s, device) => events.Add("updated " + device.Name);
                scanner.ScanHandlerRemoved += (s, device) => events.Add("removed " + device.Name);
                scanner.StartScan();
                Assert.Equal("found pen", RadioFolder.Next(events));
                File.WriteAllText(Path.Combine(pen, "name"), "renamed");
                Assert.Equal("updated renamed", RadioFolder.Next(events));
                Directory.Delete(pen, true);
                // The removed event still carries the last name read, renamed.
                Assert.Equal("removed renamed", RadioFolder.Next(events));
                scanner.StopScan();
            }
        }
    }
}
