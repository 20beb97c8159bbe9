// Starts one stand-in device and prints what it receives until it is stopped.
// Arguments: product name, model number, serial number, version, UDP port.
// Example: dotnet run --project stubs/StandInDevice -- GC-Quad TORDEVEL100 Q0000001 1.2.3.4 9965
using System;
using System.Threading;

namespace QualaNo.StandIns
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: StandInDevice PRODUCT MODEL SERIAL VERSION UDP_PORT");
                return 2;
            }
            var device = new StandInDevice(args[0], args[1], args[2], args[3]) { Log = Console.Out };
            device.Start(int.Parse(args[4]));
            Console.WriteLine("{0} {1} {2} version {3}: UDP port {4}, TCP 127.0.0.1:{5}", device.ProductName, device.ModelNumber, device.SerialNumber, device.Version, device.UdpPort, device.TcpPort);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
