using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ChannelsNet.Mtp;
using QualaNo.Data.Tordevel;
using QualaNo.Devices;
using QualaNo.StandIns;

namespace QualaNo.Example
{
    /// <summary>
    /// Finds the devices on the network (and over MTP on Windows) and prints each with the version
    /// it reports over TCP. Argument: the broadcast endpoint, default 127.255.255.255:9965.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // IPEndPoint.Parse throws FormatException on a malformed argument. The static endpoint
            // is set before the NetDeviceFinder below is constructed.
            NetDeviceFinder.UdpBroadcastEndpoint = IPEndPoint.Parse(args.Length > 0 ? args[0] : "127.255.255.255:9965");

            var mtpDeviceFinders = new List<IMtpDeviceFinder>();
            if (MTPChannel.IsPlatformSupported)
            {
                mtpDeviceFinders.Add(new MtpDeviceFinder(MtpDeviceFinder.TordevelVidPid));
                mtpDeviceFinders.Add(new MtpDeviceFinder(MtpDeviceFinder.GchVidPid));
            }
            else
            {
                // MTPChannel needs Windows: devices get the stand-in MTP client, which knows no devices.
                DeviceFactory.RegisterMtpClientFactory(() => new StandInMtpClient(new Dictionary<string, StandInDevice>()));
            }

            // Port 0 on loopback lets the OS pick a free local port for the finder.
            using (var manager = new DeviceManager(mtpDeviceFinders, new NetDeviceFinder(new IPEndPoint(IPAddress.Loopback, 0))))
            {
                // The first refresh broadcasts; the replies are listed by the second.
                manager.Refresh();
                // Devices whose replies arrive after this pause are not in the list that the
                // second refresh builds.
                Thread.Sleep(500);
                manager.Refresh();

                Console.WriteLine("{0} device(s) found", manager.Devices.Count);
                foreach (var device in manager.Devices)
                {
                    Console.Write("{0} {1} {2} ({3}): ", device.DeviceInfo.ProductName, device.DeviceInfo.ModelNumber, device.DeviceInfo.SerialNumber, device.GetType().Name);
                    if (device is GCQuad quad)
                    {
                        Console.WriteLine("version {0}", (await quad.Tcp.GetVersionData()).TivaVersion);
                    }
                    else if (device is GCHawk hawk)
                    {
                        var version = await hawk.Tcp.GetVersionData();
                        // Only the first two GCHawk words are copied, so TordevelVersionData
                        // formats the version the same way as for GCQuad.
                        Console.WriteLine("version {0}", new TordevelVersionData { TivaFirmwareVersion = version.TivaFirmwareVersion, TivaBuildNumber = version.TivaBuildNumber }.TivaVersion);
                        await hawk.Tcp.StartCalibration();
                        await hawk.Tcp.StopCalibration();
                        Console.WriteLine("  calibration started and stopped");
                    }
                    else
                    {
                        Console.WriteLine("no version request for this model");
                    }
                    device.Dispose();
                }
            }
        }
    }
}
