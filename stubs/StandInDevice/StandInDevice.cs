// Stand-in for a real GCQuad or GCHawk device, on loopback. It is not the device's firmware: it
// answers just the requests this library sends, computing every answer from its identity and
// version and the request. UDP on the given port (any address, shared with other stand-ins):
// HostAlive is answered with DeviceAlive naming its TCP port. TCP on 127.0.0.1, ephemeral port:
// get-version (0x0203) is answered with 0x1203 and five version words. Every message ID it
// receives is recorded, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using QualaNo.Data;
using QualaNo.Messaging;

namespace QualaNo.StandIns
{
    public class StandInDevice : IDisposable
    {
        private const ushort HostAlive = 0x0021;
        private const ushort DeviceAlive = 0x0020;
        private const ushort GetVersion = 0x0203;
        private const ushort GetVersionAck = 0x1203;

        private readonly List<ushort> receivedIds = new List<ushort>();
        private UdpClient udp;
        private TcpListener tcp;

        public string ProductName { get; }
        public string ModelNumber { get; }
        public string SerialNumber { get; }
        public string Version { get; }
        public int UdpPort { get; private set; }
        public int TcpPort { get; private set; }

        /// <summary>
        /// Where each received message is reported; null reports nothing.
        /// </summary>
        public TextWriter Log { get; set; }

        public StandInDevice(string productName, string modelNumber, string serialNumber, string version)
        {
            ProductName = productName;
            ModelNumber = modelNumber;
            SerialNumber = serialNumber;
            Version = version;
        }

        /// <summary>
        /// The IDs received so far over UDP and TCP, in order.
        /// </summary>
        public ushort[] ReceivedIds
        {
            get
            {
                lock (receivedIds) return receivedIds.ToArray();
            }
        }

        /// <summary>
        /// Starts listening; udpPort 0 takes a free port.
        /// </summary>
        public void Start(int udpPort)
        {
            tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            TcpPort = ((IPEndPoint)tcp.LocalEndpoint).Port;

            udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, udpPort));
            UdpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;

            Task.Run(UdpLoop);
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// The identity in the DeviceAlive layout: ChannelType 0 and one port, the TCP one.
        /// </summary>
        public byte[] DeviceAlivePayload()
        {
            var data = new DeviceAliveMessageData { ProductName = ProductName, ModelNumber = ModelNumber, SerialNumber = SerialNumber, ChannelType = 0, PortCount = 1 };
            data.PortsAvailable[0] = (ushort)TcpPort;
            return MessageSerializer.Default.Serialize(data).Payload;
        }

        /// <summary>
        /// Five words: major &lt;&lt; 24 | minor &lt;&lt; 16 | release, build, then three zero words.
        /// </summary>
        public byte[] VersionPayload()
        {
            var parts = Array.ConvertAll(Version.Split('.'), uint.Parse);
            var words = new uint[5];
            words[0] = (parts[0] << 24) | ((parts.Length > 1 ? parts[1] : 0) << 16) | (parts.Length > 2 ? parts[2] : 0);
            words[1] = parts.Length > 3 ? parts[3] : 0;
            var payload = new byte[20];
            Buffer.BlockCopy(words, 0, payload, 0, payload.Length);
            return payload;
        }

        private void Record(string transport, ushort id, IPEndPoint from)
        {
            lock (receivedIds) receivedIds.Add(id);
            Log?.WriteLine("{0} {1} received 0x{2:X4} from {3}", SerialNumber, transport, id, from);
        }

        private static byte[] Frame(ushort id, byte[] payload)
        {
            var bytes = new byte[4 + payload.Length];
            BitConverter.GetBytes(id).CopyTo(bytes, 0);
            BitConverter.GetBytes((ushort)payload.Length).CopyTo(bytes, 2);
            payload.CopyTo(bytes, 4);
            return bytes;
        }

        private async Task UdpLoop()
        {
            try
            {
                while (true)
                {
                    var datagram = await udp.ReceiveAsync();
                    if (datagram.Buffer.Length < 4) continue;
                    var id = BitConverter.ToUInt16(datagram.Buffer, 0);
                    Record("UDP", id, datagram.RemoteEndPoint);
                    if (id == HostAlive)
                    {
                        var reply = Frame(DeviceAlive, DeviceAlivePayload());
                        await udp.SendAsync(reply, reply.Length, datagram.RemoteEndPoint);
                    }
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private async Task AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = await tcp.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var header = new byte[4];
                    while (true)
                    {
                        await stream.ReadExactlyAsync(header, 0, 4);
                        var id = BitConverter.ToUInt16(header, 0);
                        await stream.ReadExactlyAsync(new byte[BitConverter.ToUInt16(header, 2)]);
                        Record("TCP", id, (IPEndPoint)client.Client.RemoteEndPoint);
                        if (id == GetVersion)
                        {
                            var reply = Frame(GetVersionAck, VersionPayload());
                            await stream.WriteAsync(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The host closed the connection.
                }
            }
        }

        public void Dispose()
        {
            udp?.Dispose();
            tcp?.Stop();
        }
    }
}
