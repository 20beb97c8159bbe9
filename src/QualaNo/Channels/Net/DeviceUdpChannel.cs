using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using ChannelsNet.Net;
using QualaNo.Data;
using QualaNo.Messaging;

namespace QualaNo.Channels.Net
{
    /// <summary>
    /// Sends and receives framed messages over UDP. The socket is bound to the local endpoint
    /// with broadcast enabled and is not connected to a peer, so replies from any address arrive.
    /// </summary>
    public class DeviceUdpChannel : IDeviceUdpChannel, IDisposable
    {
        private readonly Subject<NetworkMessage> messages = new Subject<NetworkMessage>();
        private readonly object commLock = new object();
        private NetworkConnectionInfo connectionInfo;
        private bool disposed;

        /// <summary>
        /// The bound socket, or null while disconnected.
        /// </summary>
        public UdpClient Client { get; private set; }

        /// <summary>
        /// Every message received while connected; each carries the socket's local endpoint.
        /// </summary>
        public IObservable<NetworkMessage> NetworkMessageObservable => messages.AsObservable();

        public NetworkConnectionInfo ConnectionInfo
        {
            get
            {
                lock (commLock) return connectionInfo;
            }
            set
            {
                lock (commLock)
                {
                    // Setting the same endpoints again keeps an open connection.
                    if (connectionInfo.Equals(value)) return;
                    Disconnect();
                    connectionInfo = value;
                }
            }
        }

        /// <summary>
        /// Binds to ConnectionInfo.LocalEndPoint and starts receiving; does nothing while
        /// connected.
        /// </summary>
        public void Connect()
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException(nameof(DeviceUdpChannel));
                if (Client != null) return;

                var client = new UdpClient(connectionInfo.LocalEndPoint) { EnableBroadcast = true };
                Client = client;
                Task.Run(() => ReceiveLoop(client));
            }
        }

        public void Disconnect()
        {
            lock (commLock)
            {
                Client?.Close();
                Client = null;
            }
        }

        private async Task ReceiveLoop(UdpClient client)
        {
            var localEndPoint = (IPEndPoint)client.Client.LocalEndPoint;
            try
            {
                while (true)
                {
                    var datagram = await client.ReceiveAsync().ConfigureAwait(false);
                    var received = new NetworkReceiveResult(datagram.Buffer, localEndPoint, datagram.RemoteEndPoint);
                    var message = MessageFrame.Parse(received.Buffer);
                    if (message != null)
                        messages.OnNext(new NetworkMessage(message, received.LocalEndPoint, received.RemoteEndPoint));
                }
            }
            catch (Exception)
            {
                // The socket was closed by Disconnect.
            }
        }

        public void Send(Message message, IPEndPoint remoteEndPoint)
        {
            var bytes = MessageFrame.GetBytes(message);
            Client.Send(bytes, bytes.Length, remoteEndPoint);
        }

        /// <summary>
        /// Sends HostAlive to remote, or to ConnectionInfo.RemoteEndPoint when remote is null.
        /// </summary>
        public void SendHostAlive(HostAliveMessageData data, IPEndPoint remote)
        {
            Send(MessageSerializer.Default.Serialize(data), remote ?? ConnectionInfo.RemoteEndPoint);
        }

        public void Dispose()
        {
            lock (commLock)
            {
                if (disposed) return;
                Disconnect();
                messages.OnCompleted();
                disposed = true;
            }
        }
    }
}
