using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

using QualaNo.Messaging;

namespace QualaNo.Channels.Net
{
    /// <summary>
    /// Sends and receives framed messages over a TCP connection from the local to the remote
    /// endpoint.
    /// </summary>
    public class DeviceTcpChannel : IDeviceTcpChannel, IDisposable
    {
        private readonly Subject<NetworkMessage> messages = new Subject<NetworkMessage>();
        private readonly object commLock = new object();
        private NetworkConnectionInfo connectionInfo;
        private TcpClient client;
        private bool disposed;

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
        /// Binds to ConnectionInfo.LocalEndPoint, connects to its RemoteEndPoint and starts
        /// receiving; does nothing while connected.
        /// </summary>
        public void Connect()
        {
            lock (commLock)
            {
                if (disposed) throw new ObjectDisposedException(nameof(DeviceTcpChannel));
                if (client != null) return;

                var tcpClient = new TcpClient(connectionInfo.LocalEndPoint);
                try
                {
                    tcpClient.Connect(connectionInfo.RemoteEndPoint);
                }
                catch (Exception)
                {
                    tcpClient.Dispose();
                    throw;
                }
                client = tcpClient;
                Task.Run(() => ReceiveLoop(tcpClient));
            }
        }

        public void Disconnect()
        {
            lock (commLock)
            {
                client?.Close();
                client = null;
            }
        }

        private async Task ReceiveLoop(TcpClient tcpClient)
        {
            var localEndPoint = (IPEndPoint)tcpClient.Client.LocalEndPoint;
            var remoteEndPoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;
            try
            {
                var stream = tcpClient.GetStream();
                while (true)
                {
                    var message = await MessageFrame.ReadAsync(stream).ConfigureAwait(false);
                    messages.OnNext(new NetworkMessage(message, localEndPoint, remoteEndPoint));
                }
            }
            catch (Exception)
            {
                // The peer closed the connection or Disconnect closed the client.
            }
        }

        public Task SendAsync(Message message)
        {
            var bytes = MessageFrame.GetBytes(message);
            return client.GetStream().WriteAsync(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Sends message and returns the first message with the expectedResponse ID. Waiting starts
        /// before the send, so an immediate reply is not missed; none in timeout_ms throws
        /// TimeoutException.
        /// </summary>
        public async Task<NetworkMessage> SendReceiveAsync(Message message, ushort expectedResponse, double timeout_ms)
        {
            var response = messages.FirstAsync(x => x.Message.ID == expectedResponse)
                                   .Timeout(TimeSpan.FromMilliseconds(timeout_ms))
                                   .ToTask();
            await SendAsync(message).ConfigureAwait(false);
            return await response.ConfigureAwait(false);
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
