using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using QualaNo.StandIns;

namespace QualaNo.Tests
{
    /// <summary>
    /// Hosts stand-in devices in the test process.
    /// </summary>
    internal static class Hosting
    {
        public static readonly IPEndPoint AnyLocal = new IPEndPoint(IPAddress.Loopback, 0);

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
