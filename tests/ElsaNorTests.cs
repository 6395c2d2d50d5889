using System.Collections.Concurrent;
using System.IO;
using ElsaNor;
using Xunit;

namespace WindowsServiceBLE.Tests
{
    public class ElsaNorTests
    {
        [Fact]
        public void BLEScannerReportsEachPenAndStops()
        {
            using (var radio = new RadioFolder())
            {
                radio.AddPen("C88B36CE51C2", "pen");
                var events = new BlockingCollection<string>();
                var scanner = BLEScanner.Scanner();
                DeviceFounded founded = (s, device) => events.Add(device.Name + " " + device.Address);
                ScannerStatusChanged status = s => events.Add(s.ToString());
                scanner.Founded += founded;
                scanner.StatusChanged += status;
                try
                {
                    scanner.StartScan();
                    Assert.Equal("Started", RadioFolder.Next(events));
                    Assert.Equal("pen 220500245500354", RadioFolder.Next(events));
                    scanner.StopScan();
                    Assert.Equal("Stoped", RadioFolder.Next(events));
                }
                finally
                {
                    scanner.Founded -= founded;
                    scanner.StatusChanged -= status;
                }
            }
        }

        [Fact]
        public void ScannerReportsUpdatedAndRemovedPeripherals()
        {
            using (var radio = new RadioFolder())
            {
                var pen = radio.AddPen("C8FD19A0B1C2", "pen");
                var events = new BlockingCollection<string>();
                var scanner = new Scanner();
                scanner.Filtered = device => true;
                scanner.ScanHandlerFounded += (s, device) => events.Add("found " + device.Name);
                scanner.ScanHandlerUpdated += (s, device) => events.Add("updated " + device.Name);
                scanner.ScanHandlerRemoved += (s, device) => events.Add("removed " + device.Name);
                scanner.StartScan();
                Assert.Equal("found pen", RadioFolder.Next(events));
                File.WriteAllText(Path.Combine(pen, "name"), "renamed");
                Assert.Equal("updated renamed", RadioFolder.Next(events));
                Directory.Delete(pen, true);
                Assert.Equal("removed renamed", RadioFolder.Next(events));
                scanner.StopScan();
            }
        }

        [Fact]
        public void ManagerHoldsATransportPerCharacteristicThatWritesAndNotifies()
        {
            using (var radio = new RadioFolder())
            {
                var pen = radio.AddPen("C8FD19A0B1C2", "pen");
                var manager = DeviceManager.Manager();
                var events = new BlockingCollection<ConnStatus>();
                DeviceConnState state = (m, device, status) => events.Add(status);
                manager.StatusChanged += state;
                try
                {
                    manager.Connect(new DeviceInfo { Address = 0xC8FD19A0B1C2 });
                    Assert.Equal(ConnStatus.Connected, RadioFolder.Next(events));
                    foreach (var uuid in RadioFolder.Characteristics)
                    {
                        Assert.NotNull(manager.GetTransport(uuid));
                    }
                    var transport = manager.GetTransport(RadioFolder.Characteristics[0]);
                    var values = new BlockingCollection<byte[]>();
                    transport.DataChanged += (t, data) => values.Add(data);

                    transport.WriteData(new byte[] { 1, 160, 255 });
                    var written = Path.Combine(pen, RadioFolder.Characteristics[0] + ".written");
                    RadioFolder.WaitFor(() => File.Exists(written) && File.ReadAllText(written) == "01 A0 FF\n");
                    File.AppendAllText(Path.Combine(pen, RadioFolder.Characteristics[0] + ".notify"), "02 7F\n");
                    Assert.Equal(new byte[] { 2, 127 }, RadioFolder.Next(values));

                    manager.Disconnect();
                    Assert.Equal(ConnStatus.DisConnected, RadioFolder.Next(events));
                    Assert.Null(manager.GetTransport(RadioFolder.Characteristics[0]));
                }
                finally
                {
                    manager.StatusChanged -= state;
                    manager.Disconnect();
                }
            }
        }

        [Fact]
        public void ManagerReportsDisableAndDroppedLinks()
        {
            using (var radio = new RadioFolder())
            {
                var pen = radio.AddPen("C8FD19A0B1C2", "pen");
                var manager = DeviceManager.Manager();
                var events = new BlockingCollection<ConnStatus>();
                DeviceConnState state = (m, device, status) => events.Add(status);
                manager.StatusChanged += state;
                try
                {
                    manager.Connect(new DeviceInfo { Address = 0x112233445566 });
                    Assert.Equal(ConnStatus.Disable, RadioFolder.Next(events));
                    manager.Connect(new DeviceInfo { Address = 0xC8FD19A0B1C2 });
                    Assert.Equal(ConnStatus.Connected, RadioFolder.Next(events));
                    Directory.Delete(pen, true);
                    Assert.Equal(ConnStatus.DisConnected, RadioFolder.Next(events));
                    Assert.False(manager.IsConnected());
                }
                finally
                {
                    manager.StatusChanged -= state;
                    manager.Disconnect();
                }
            }
        }
    }
}
