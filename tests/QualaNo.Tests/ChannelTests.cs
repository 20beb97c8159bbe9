using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ChannelsNet.Mtp;
using CommonNet.Interop;
using QualaNo.Channels.Mtp;
using QualaNo.Channels.Net;
using QualaNo.Channels.Net.Gch;
using QualaNo.Channels.Net.Tordevel;
using QualaNo.Data;
using QualaNo.Messaging;
using QualaNo.StandIns;
using Xunit;

namespace QualaNo.Tests
{
    public class ChannelTests
    {
        /// <summary>
        /// Sets ConnectionInfo before calling Connect and returns the same channel, so the call can
        /// sit inside a using statement; the DeviceTcpChannel constraint lets both the Tordevel and
        /// the Gch channels use it.
        /// </summary>
        private static T Connected<T>(T channel, IPEndPoint remote) where T : DeviceTcpChannel
        {
            channel.ConnectionInfo = new NetworkConnectionInfo(Hosting.AnyLocal, remote);
            channel.Connect();
            return channel;
        }

        [Fact]
        public async Task TordevelTcpChannelReadsVersion()
        {
            using (var device = Hosting.Start("GC-Quad", "TORDEVEL100", "Q0000001", "1.2.3.4"))
            using (var channel = Connected(new TordevelTcpChannel(), Hosting.TcpEndPoint(device)))
            {
                var version = await channel.GetVersionData(2000);
                Assert.Equal("1.2.3.4", version.TivaVersion);
            }
        }

        [Fact]
        public async Task GchTcpChannelReadsVersionAndCalibrates()
        {
            using (var device = Hosting.Start("GCHawk", "GCH100", "H0000001", "5.6.7.8"))
            using (var channel = Connected(new GchTcpChannel(), Hosting.TcpEndPoint(device)))
            {
                var version = await channel.GetVersionData(2000);
                Assert.Equal((0x05060007u, 8u), (version.TivaFirmwareVersion, version.TivaBuildNumber));

                await channel.StartCalibration();
                await channel.StopCalibration();
                Assert.True(Hosting.WaitUntil(() => device.ReceivedIds.Length == 3));
                Assert.Equal(new ushort[] { 515, 559, 560 }, device.ReceivedIds);
            }
        }

        [Fact]
        public async Task NoReplyInTimeThrowsTimeout()
        {
            // Port 0 lets the operating system pick a free port, and the listener is never
            // accepted from or answered, so only the timeout can end the request.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                using (var channel = Connected(new TordevelTcpChannel(), (IPEndPoint)silent.LocalEndpoint))
                {
                    // The short timeout keeps the test fast, and it must surface as a
                    // TimeoutException rather than hang.
                    await Assert.ThrowsAsync<TimeoutException>(() => channel.GetVersionData(100));
                }
            }
            finally
            {
                // Stopping in finally frees the port even when the assertion fails.
                silent.Stop();
            }
        }

        [Fact]
        public async Task HostAliveOverUdpBringsDeviceAlive()
        {
            using (var device = Hosting.Start("GC-Quad", "TORDEVEL100", "Q0000002", "1.0"))
            using (var channel = new DeviceUdpChannel())
            {
                channel.ConnectionInfo = new NetworkConnectionInfo(Hosting.AnyLocal, new IPEndPoint(IPAddress.Loopback, device.UdpPort));
                channel.Connect();
                // The reply task is built and subscribed before the host-alive is sent, so an
                // early DeviceAlive cannot be missed; the five-second Timeout turns silence into a
                // test failure.
                var reply = channel.NetworkMessageObservable.FirstAsync(x => x.Message.ID == MessageID.DeviceAlive).Timeout(TimeSpan.FromSeconds(5)).ToTask();

                channel.SendHostAlive(new HostAliveMessageData(), null);

                var message = await reply;
                // The received message records which local socket it came in on, and that must be
                // the channel's own client socket.
                Assert.Equal(channel.Client.Client.LocalEndPoint, message.LocalEndPoint);
                var data = MessageSerializer.Default.Deserialize<DeviceAliveMessageData>(message.Message);
                Assert.Equal(("Q0000002", (ushort)device.TcpPort), (data.SerialNumber, data.PortsAvailable[0]));
            }
        }

        [Fact]
        public void SettingConnectionInfoKeepsOrDropsTheConnection()
        {
            using (var channel = new DeviceUdpChannel())
            {
                var info = new NetworkConnectionInfo(Hosting.AnyLocal, new IPEndPoint(IPAddress.Loopback, 9));
                channel.ConnectionInfo = info;
                channel.Connect();
                var client = channel.Client;

                // Only the local endpoint changes here while the remote stays the same, so Connect
                // keeps the existing client object.
                channel.ConnectionInfo = new NetworkConnectionInfo(new IPEndPoint(IPAddress.Loopback, 0), new IPEndPoint(IPAddress.Loopback, 9));
                channel.Connect();
                Assert.Same(client, channel.Client);

                // A different remote port drops the client at once, on the setter alone, without
                // any call to Connect.
                channel.ConnectionInfo = new NetworkConnectionInfo(Hosting.AnyLocal, new IPEndPoint(IPAddress.Loopback, 10));
                Assert.Null(channel.Client);
            }
        }

        [Fact]
        public void RefusedMtpCommandThrowsWithResponseCode()
        {
            var devices = new Dictionary<string, StandInDevice> { ["quad"] = new StandInDevice("GC-Quad", "TORDEVEL100", "Q0000004", "1.0") };
            using (var channel = new DeviceMtpChannel(new StandInMtpClient(devices)))
            {
                var refused = Assert.Throws<MTPChannelException>(() => channel.RetrieveDeviceInfo());
                // S_OK shows that the call itself went through, while the response code carries
                // the device's refusal; the exception exposes both.
                Assert.Equal((HResult.S_OK, MTPResponseCode.MTP_RESPONSE_SESSION_NOT_OPEN), (refused.HRes, refused.ResponseCode));
            }
        }
    }
}
