/*
 * Drives the bridge as a page would. Each test makes a radio folder with pen folders, then opens
 * WebSocket pages on the in-process RoServer or calls a handler directly. It sends JSON requests
 * and checks the replies and pushes that come back. Replies are read through Page.Take or Next,
 * and AssertAnswered checks a response together with its connection-status push, whatever their
 * order. The server is a singleton started on first use and left running, so the tests share it
 * and run one after another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratatra.websock;
using ElsaNor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WindowsServiceBLE.Tests
{
    /// <summary>
    /// Each job as a page uses it, through RoServer on a radio folder with two pens.
    /// </summary>
    public class DratatraTests
    {
        /// <summary>
        /// Both addresses are the hex folder names TwoPens creates, so the radio lists these pens;
        /// in JSON they travel as decimal, e.g. 0xC88B36CE51C2 is 220500245500354.
        /// </summary>
        const ulong PenA = 0xC88B36CE51C2, PenB = 0xC88B36CE51C3;
        const string Start = "{\"ServiceType\":\"scan\",\"Action\":\"start\"}";
        const string Stop = "{\"ServiceType\":\"scan\",\"Action\":\"stop\"}";
        const string Disconnect = "{\"ServiceType\":\"conn\",\"Action\":\"disconnect\"}";
        const string Malformed = "{\"ServiceType\":";

        /// <summary>
        /// Concatenating the ulong writes it in decimal, so Connect(PenA) carries Address
        /// 220500245500354.
        /// </summary>
        static string Connect(ulong address)
        {
            return "{\"ServiceType\":\"conn\",\"Action\":\"connect\",\"Device\":{\"Address\":" + address + "}}";
        }

        static Page Open(string path)
        {
            // Start only once: the server is shared by every test and stays up between them.
            if (!RoServer.Server().IsRunning())
            {
                RoServer.Server().StartServer();
            }
            return new Page(path);
        }

        static RadioFolder TwoPens()
        {
            var radio = new RadioFolder();
            radio.AddPen("C88B36CE51C2", "pen");
            radio.AddPen("C88B36CE51C3", "pen2");
            return radio;
        }

        static Page ConnectedPage()
        {
            // Consumes the connect response and its connected push, so callers start on a page
            // linked to PenA with nothing left unread.
            var page = Open(RoUri.UriBle);
            page.Send(Connect(PenA));
            AssertAnswered(page.Take(2), "connect", "connected");
            return page;
        }

        /// <summary>
        /// The response comes right after the request, the push when the link has changed: either
        /// may come first.
        /// </summary>
        static void AssertAnswered(IList<JObject> messages, string action, string connStatus)
        {
            Assert.Contains(messages, m => Is(m, "response", action) && (int)m["Result"] == 0);
            Assert.Contains(messages, m => Is(m, "push", "connstatus") && (string)m["ConnStatus"] == connStatus);
        }

        static bool Is(JObject message, string direction, string action)
        {
            return (string)message["Direction"] == direction && (string)message["Action"] == action;
        }

        [Fact]
        public void ScanPushesEachPenAndStopsWhenThePageCloses()
        {
            // BLEScanner is a singleton, so its status changes are queued here and awaited one by
            // one.
            var statuses = new BlockingCollection<ScannerStatus>();
            ScannerStatusChanged changed = status => statuses.Add(status);
            BLEScanner.Scanner().StatusChanged += changed;
            try
            {
                using (var radio = TwoPens())
                {
                    using (var page = Open(RoUri.UriScan))
                    {
                        page.Send(Start);
                        var messages = page.Take(3);
                        Assert.Contains(messages, m => Is(m, "response", "start") && (int)m["Result"] == 0);
                        var founded = messages.Where(m => Is(m, "push", "founded")).Select(m => m["Device"]["Name"] + " " + m["Device"]["Address"]);
                        // Sorted because the pens may be found in either order; each address is
                        // the decimal of its folder name.
                        Assert.Equal(new[] { "pen 220500245500354", "pen2 220500245500355" }, founded.OrderBy(d => d));
                        page.Send(Stop);
                        Assert.True(Is(page.Next(), "response", "stop"));
                        Assert.Equal(ScannerStatus.Started, RadioFolder.Next(statuses));
                        Assert.Equal(ScannerStatus.Stoped, RadioFolder.Next(statuses));
                        page.Send(Start);
                        Assert.Equal(ScannerStatus.Started, RadioFolder.Next(statuses));
                    }
                    // Disposing the page only closed the socket, and that is expected to stop the
                    // scan left running above.
                    Assert.Equal(ScannerStatus.Stoped, RadioFolder.Next(statuses));
                }
            }
            finally
            {
                // Unsubscribes even on failure, since the singleton would otherwise keep feeding
                // this test's collection.
                BLEScanner.Scanner().StatusChanged -= changed;
            }
        }

        [Fact]
        public void ConnectionPushesConnectedAndDisconnected()
        {
            using (var radio = TwoPens())
            {
                using (var page = ConnectedPage())
                {
                    page.Send(Disconnect);
                    AssertAnswered(page.Take(2), "disconnect", "disconnected");
                    page.Send(Connect(PenA));
                    AssertAnswered(page.Take(2), "connect", "connected");
                    // Removing PenA's folder takes it off the radio, which should push
                    // disconnected to the page without any request.
                    Directory.Delete(Path.Combine(radio.Root, "C88B36CE51C2"), true);
                    Assert.Equal("disconnected", (string)page.Next()["ConnStatus"]);
                    // Connecting through the manager rather than the page still pushes to the
                    // page; across the two calls for one pen the page expects connected,
                    // disconnected, connected in that order.
                    DeviceManager.Manager().Connect(new DeviceInfo { Address = PenB });
                    DeviceManager.Manager().Connect(new DeviceInfo { Address = PenB });
                    Assert.Equal(new[] { "connected", "disconnected", "connected" }, page.Take(3).Select(m => (string)m["ConnStatus"]));
                }
                // The closed page's dispatcher leaves the manager's status events.
                RadioFolder.WaitFor(() => DeviceManager.Manager().StatusChanged == null);
            }
        }

        [Fact]
        public void ConnectionRefusesMissingAddressesAndReportsAbsentPens()
        {
            using (var radio = TwoPens())
            using (var page = Open(RoUri.UriBle))
            {
                // Address 0 and a missing Device are both refused with Result -1 and a message
                // about the address.
                foreach (var request in new[] { Connect(0), "{\"ServiceType\":\"conn\",\"Action\":\"connect\"}" })
                {
                    page.Send(request);
                    var response = page.Next();
                    Assert.Equal(-1, (int)response["Result"]);
                    Assert.Contains("bluetooth address", (string)response["Message"]);
                }
                // A well-formed address with no folder on the radio is answered with success, but
                // the push reports status disable.
                page.Send(Connect(0x112233445566));
                AssertAnswered(page.Take(2), "connect", "disable");
            }
        }

        [Fact]
        public void CommandRequestIsWrittenToThePen()
        {
            using (var radio = TwoPens())
            using (var page = ConnectedPage())
            {
                page.Send("{\"ServiceType\":\"cmdReq\",\"Direction\":\"request\",\"ReqData\":[1,160,255]}");
                var written = Path.Combine(radio.Root, "C88B36CE51C2", RoProfile.CharacteristicCmdReqGuid + ".written");
                RadioFolder.WaitFor(() => File.Exists(written) && File.ReadAllText(written) == "01 A0 FF\n");
            }
        }

        [Fact]
        public void PenValuesAreRelayedToThePage()
        {
            using (var radio = TwoPens())
            using (var page = ConnectedPage())
            {
                var values = new Dictionary<Guid, string>
                {
                    { RoProfile.CharacteristicCmdRespGuid, "02 7F" },
                    { RoProfile.CharacteristicNotifyGuid, "03" },
                    { RoProfile.CharacteristicWritingRealtimeGuid, "04 05" },
                    { RoProfile.CharacteristicWritingOfflineGuid, "06" },
                };
                foreach (var value in values)
                {
                    // Each value is appended as a hex line to the characteristic's notify file so
                    // the pen reports it; 02 7F should arrive as 2,127.
                    File.AppendAllText(Path.Combine(radio.Root, "C88B36CE51C2", value.Key + ".notify"), value.Value + "\n");
                }
                // The payload key differs by ServiceType, so the ?? chain picks whichever of
                // RespData, Data or WritingData is present.
                var pushes = page.Take(4).Select(m => m["ServiceType"] + " " + string.Join(",", m["RespData"] ?? m["Data"] ?? m["WritingData"]));
                // Ordinal sort fixes the order, because the four pushes may arrive in any order.
                Assert.Equal(new[] { "cmdResp 2,127", "notify 3", "offlineWriging 6", "writing 4,5" }, pushes.OrderBy(p => p, StringComparer.Ordinal));
                var transport = DeviceManager.Manager().GetTransport(RoProfile.CharacteristicNotifyGuid);
                // Destroying a fresh HandleNotify must leave the relays on the shared transport as
                // they were.
                var relays = transport.DataChanged;
                new HandleNotify().Destory();
                Assert.Equal(relays, transport.DataChanged);
            }
        }

        [Fact]
        public void HandleConnectionSwitchesToAnotherPen()
        {
            using (var radio = TwoPens())
            {
                var sent = new BlockingCollection<JObject>();
                var connection = new HandleConnection();
                // No socket here: Send is replaced so each outgoing JSON is parsed and queued for
                // the test.
                connection.Send = json => sent.Add(JObject.Parse(json));
                try
                {
                    connection.OnMessage(Connect(PenA));
                    AssertAnswered(new[] { RadioFolder.Next(sent), RadioFolder.Next(sent) }, "connect", "connected");
                    connection.OnMessage(Connect(PenB));
                    var messages = new[] { RadioFolder.Next(sent), RadioFolder.Next(sent), RadioFolder.Next(sent) };
                    AssertAnswered(messages, "connect", "connected");
                    var statuses = messages.Where(m => Is(m, "push", "connstatus")).Select(m => m["ConnStatus"] + " " + m["Device"]["Address"]);
                    // PenA must be reported disconnected before PenB connected; the address token
                    // prints as decimal, like the PenA concatenation.
                    Assert.Equal(new[] { "disconnected " + PenA, "connected " + PenB }, statuses);
                }
                finally
                {
                    // Releases the handler even when an assertion fails.
                    connection.Destory();
                }
            }
        }

        [Fact]
        public void MalformedAndRefusedRequestsGetNoReply()
        {
            using (var radio = TwoPens())
            {
                using (var page = Open(RoUri.UriScan))
                {
                    // The malformed request gets no reply, shown by the next message being the
                    // stop response.
                    page.Send(Malformed);
                    page.Send(Stop);
                    Assert.True(Is(page.Next(), "response", "stop"));
                }
                using (var page = ConnectedPage())
                {
                    page.Send(Malformed);
                    // A notify request on this path is dropped silently too, so the next two
                    // messages must belong to the disconnect.
                    page.Send("{\"ServiceType\":\"notify\",\"Direction\":\"request\"}");
                    page.Send(Disconnect);
                    AssertAnswered(page.Take(2), "disconnect", "disconnected");
                }
            }
        }
    }
}
