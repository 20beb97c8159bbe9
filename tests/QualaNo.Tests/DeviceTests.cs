using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using QualaNo.Data;
using QualaNo.Devices;
using QualaNo.Messaging;
using QualaNo.StandIns;
using Xunit;

namespace QualaNo.Tests
{
    [Collection(StaticSettingsCollection.Name)]
    public class DeviceTests
    {
        [Fact]
        public void NetDeviceFinderListsAndAcknowledgesDevice()
        {
            using (var device = Hosting.Start("GC-Quad", "TORDEVEL100", "Q0000005", "1.0"))
            {
                // Called before the finder is created, just as the next test sets the static
                // broadcast endpoint before creating its finder.
                Hosting.BroadcastTo(device);
                using (var finder = new NetDeviceFinder(Hosting.AnyLocal))
                {
                    // FindDevices runs again on every poll, so one early or lost broadcast cannot
                    // fail the test.
                    Assert.True(Hosting.WaitUntil(() => { finder.FindDevices(); return finder.DeviceConnectionInfos.Count == 1; }));

                    var found = finder.DeviceConnectionInfos.Single();
                    Assert.Equal(("GC-Quad", "TORDEVEL100", "Q0000005"), (found.DeviceInfo.ProductName, found.DeviceInfo.ModelNumber, found.DeviceInfo.SerialNumber));
                    Assert.Equal(Hosting.TcpEndPoint(device), found.ConnectionInfo.RemoteEndPoint);
                    // The local endpoint is the one that was passed to the finder.
                    Assert.Equal(Hosting.AnyLocal, found.ConnectionInfo.LocalEndPoint);
                    // The finder answers a DeviceAlive by sending DeviceAliveReceived back to the
                    // device.
                    Assert.True(Hosting.WaitUntil(() => device.ReceivedIds.Contains(MessageID.DeviceAliveReceived)));
                }
            }
        }

        [Fact]
        public async Task NetDeviceFinderSkipsRepliesWithoutPortsOrOfAnotherChannelType()
        {
            using (var fake = new UdpClient())
            {
                // ReuseAddress and port 0 give the fake its own free port, which then becomes the
                // broadcast target.
                fake.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                fake.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
                NetDeviceFinder.UdpBroadcastEndpoint = new IPEndPoint(IPAddress.Parse("127.255.255.255"), ((IPEndPoint)fake.Client.LocalEndPoint).Port);
                using (var finder = new NetDeviceFinder(Hosting.AnyLocal))
                {
                    finder.FindDevices();
                    // The sender of the first broadcast is the finder's socket, and every reply is
                    // sent there.
                    var host = (await fake.ReceiveAsync()).RemoteEndPoint;
                    Action<string, byte, byte> reply = (serial, channelType, portCount) =>
                    {
                        var data = new DeviceAliveMessageData { ProductName = "GC-Quad", ModelNumber = "TORDEVEL100", SerialNumber = serial, ChannelType = channelType, PortCount = portCount };
                        data.PortsAvailable[0] = 4000;
                        var payload = MessageSerializer.Default.Serialize(data).Payload;
                        // The frame is the 2-byte message id, then the 2-byte payload length, then
                        // the payload, in BitConverter's machine byte order.
                        var frame = BitConverter.GetBytes(MessageID.DeviceAlive).Concat(BitConverter.GetBytes((ushort)payload.Length)).Concat(payload).ToArray();
                        fake.Send(frame, frame.Length, host);
                    };

                    // F1 is resent on every poll; the final count of two shows that repeats of a
                    // known serial add no entry.
                    Assert.True(Hosting.WaitUntil(() => { reply("F1", 0, 1); return finder.DeviceConnectionInfos.Count == 1; }));
                    // Channel type 1 is skipped.
                    reply("F2", 1, 1);
                    // A reply listing zero ports is skipped.
                    reply("F3", 0, 0);
                    reply("F4", 0, 1);
                    Assert.True(Hosting.WaitUntil(() => finder.DeviceConnectionInfos.Count == 2));
                    // Entries keep the order in which they were found.
                    Assert.Equal(new[] { "F1", "F4" }, finder.DeviceConnectionInfos.Select(x => x.DeviceInfo.SerialNumber));
                }
            }
        }

        [Fact]
        public async Task DeviceManagerBuildsOneDeviceOfTheRightClassEach()
        {
            Hosting.RegisterMtpClients();
            using (var quad = Hosting.Start("GC-Quad", "TORDEVEL100", "Q0000006", "1.2.3.4"))
            using (var hawk = Hosting.Start("GCHawk", "GCH100", "H0000006", "2.5.0.17", quad.UdpPort))
            using (var other = Hosting.Start("GC-Quad", "TORDEVEL200", "Q0000007", "9.9", quad.UdpPort))
            {
                Hosting.BroadcastTo(quad);
                ReadOnlyCollection<IDevice> devices;
                // No MTP finders are passed, so only the network finder supplies devices.
                using (var manager = new DeviceManager(new IMtpDeviceFinder[0], new NetDeviceFinder(Hosting.AnyLocal)))
                {
                    Assert.True(Hosting.WaitUntil(() => { manager.Refresh(); return manager.Devices.Count == 3; }));
                    // One more Refresh must keep the same three devices without adding duplicates.
                    manager.Refresh();
                    devices = manager.Devices;
                    Assert.Equal(3, devices.Count);

                    var gcQuad = devices.OfType<GCQuad>().Single();
                    var gcHawk = devices.OfType<GCHawk>().Single();
                    // TORDEVEL200 has no class of its own, so it becomes a plain Device.
                    var plain = devices.Single(x => x.GetType() == typeof(Device));
                    Assert.Equal(("Q0000006", "H0000006", "Q0000007"), (gcQuad.DeviceInfo.SerialNumber, gcHawk.DeviceInfo.SerialNumber, plain.DeviceInfo.SerialNumber));
                    Assert.Equal((DeviceProductType.GCHawk, DeviceModelType.GCH100), (gcHawk.ProductType, gcHawk.ModelType));
                    Assert.Equal("1.2.3.4", (await gcQuad.Tcp.GetVersionData(2000)).TivaVersion);
                    Assert.Equal(17u, (await gcHawk.Tcp.GetVersionData(2000)).TivaBuildNumber);
                }

                // Disposing the manager disposes its devices and their channels.
                Assert.All(devices, x => Assert.Throws<ObjectDisposedException>(() => x.Tcp.Connect()));
            }
        }

        /// <summary>
        /// Always reports whatever fixed list it was given, and FindDevices does nothing.
        /// </summary>
        private class ListedMtpDevices : IMtpDeviceFinder
        {
            public ReadOnlyCollection<DeviceConnectionInfo<string>> DeviceConnectionInfos { get; set; }
            public void FindDevices() { }
            public void Dispose() { }
        }

        [Fact]
        public async Task DeviceFoundOverMtpAndNetworkIsOneDevice()
        {
            Hosting.RegisterMtpClients();
            using (var quad = Hosting.Start("GC-Quad", "TORDEVEL-Beta", "Q0000009", "4.3.2.1"))
            {
                Hosting.MtpDevices["usb-both"] = quad;
                Hosting.BroadcastTo(quad);
                var info = new DeviceInfo { ProductName = "GC-Quad", ModelNumber = "TORDEVEL-Beta", SerialNumber = "Q0000009" };
                var mtpFinder = new ListedMtpDevices { DeviceConnectionInfos = Array.AsReadOnly(new[] { new DeviceConnectionInfo<string>(info, "usb-both") }) };
                var netFinder = new NetDeviceFinder(Hosting.AnyLocal);
                using (var manager = new DeviceManager(new[] { mtpFinder }, netFinder))
                {
                    // The MTP list is fixed, so the wait only tracks the network finder.
                    Assert.True(Hosting.WaitUntil(() => { manager.Refresh(); return netFinder.DeviceConnectionInfos.Count == 1; }));
                    manager.Refresh();

                    // Single proves the MTP and network entries for the same product, serial and
                    // model became one device that holds both channels.
                    using (var device = (GCQuad)manager.Devices.Single())
                    {
                        Assert.Equal("4.3.2.1", device.Mtp.RetrieveVersionData().TivaVersion);
                        Assert.Equal("4.3.2.1", (await device.Tcp.GetVersionData(2000)).TivaVersion);
                    }
                }
            }
        }

        [Fact]
        public void DevicesReadInfoAndVersionOverRegisteredMtpClient()
        {
            Hosting.RegisterMtpClients();
            Hosting.MtpDevices["usb-quad"] = new StandInDevice("GC-Quad", "TORDEVEL-Beta", "Q0000008", "2.0.1.7");
            Hosting.MtpDevices["usb-hawk"] = new StandInDevice("GCHawk", "GCH100", "H0000008", "3.4.5.6");
            // CreateDevice picks the class from the product and model text.
            using (var quad = (GCQuad)DeviceFactory.CreateDevice(new DeviceInfo { ProductName = "GC-Quad", ModelNumber = "TORDEVEL-Beta", SerialNumber = "Q0000008" }))
            using (var hawk = (GCHawk)DeviceFactory.CreateDevice(new DeviceInfo { ProductName = "GCHawk", ModelNumber = "GCH100", SerialNumber = "H0000008" }))
            {
                quad.Mtp.ConnectionInfo = "usb-quad";
                quad.Mtp.Connect();
                hawk.Mtp.ConnectionInfo = "usb-hawk";
                hawk.Mtp.Connect();

                var info = quad.Mtp.RetrieveDeviceInfo();
                // The info the device reports must match the created device's info under the
                // comparer, which looks at product, serial and model.
                Assert.True(DeviceInfoEqualityComparer.Default.Equals(quad.DeviceInfo, info));
                Assert.Equal("2.0.1.7", quad.Mtp.RetrieveVersionData().TivaVersion);
                var version = hawk.Mtp.RetrieveVersionData();
                Assert.Equal((0x03040005u, 6u), (version.TivaFirmwareVersion, version.TivaBuildNumber));
            }
        }
    }
}
