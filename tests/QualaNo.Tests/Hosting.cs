using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Threading;
using QualaNo.Devices;
using QualaNo.StandIns;
using Xunit;

namespace QualaNo.Tests
{
    /// <summary>
    /// Tests that set NetDeviceFinder.UdpBroadcastEndpoint or register the MTP client factory.
    /// </summary>
    [CollectionDefinition(Name)]
    public class StaticSettingsCollection
    {
        public const string Name = "Static settings";
    }

    /// <summary>
    /// Hosts stand-in devices in the test process.
    /// </summary>
    internal static class Hosting
    {
        public static readonly IPEndPoint AnyLocal = new IPEndPoint(IPAddress.Loopback, 0);

        /// <summary>
        /// The devices behind the stand-in MTP client, by MTP device id.
        /// </summary>
        public static readonly ConcurrentDictionary<string, StandInDevice> MtpDevices = new ConcurrentDictionary<string, StandInDevice>();

        /// <summary>
        /// DeviceFactory keeps the first factory registered in a process, so every test registers
        /// this same one before it creates a device.
        /// </summary>
        public static void RegisterMtpClients()
        {
            DeviceFactory.RegisterMtpClientFactory(() => new StandInMtpClient(MtpDevices));
        }

        /// <summary>
        /// Points NetDeviceFinder at the loopback broadcast address on the devices' UDP port.
        /// </summary>
        public static void BroadcastTo(StandInDevice device)
        {
            NetDeviceFinder.UdpBroadcastEndpoint = new IPEndPoint(IPAddress.Parse("127.255.255.255"), device.UdpPort);
        }

        public static StandInDevice Start(string product, string model, string serial, string version, int udpPort = 0)
        {
            var device = new StandInDevice(product, model, serial, version);
            device.Start(udpPort);
            return device;
        }

        public static IPEndPoint TcpEndPoint(StandInDevice device)
        {
            return new IPEndPoint(IPAddress.Loopback, device.TcpPort);
        }

        /// <summary>
        /// Waits up to five seconds for condition; returns whether it came true.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(5)) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
