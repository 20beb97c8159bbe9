/*
 * Discovers devices over UDP: one channel per given local endpoint broadcasts HostAlive, and
 * DeviceAlive replies become device identities with network endpoints. Replies are handled on the
 * observable's thread while FindDevices runs on the caller's, so the result list and its parallel
 * timestamps are guarded by devConInfosLock. An entry stays until no reply for it has been seen in
 * five minutes; the next FindDevices then drops it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QualaNo.Data;
using QualaNo.Data.Formatters;
using QualaNo.Messaging;
using QualaNo.Channels.Net;
using System.Reactive.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;

namespace QualaNo.Devices
{
    public class NetDeviceFinder : INetDeviceFinder
    {
        /// <summary>
        /// Where FindDevices sends HostAlive; read when a finder is created.
        /// </summary>
        public static IPEndPoint UdpBroadcastEndpoint { get; set; } = new IPEndPoint(IPAddress.Broadcast, 9965);
        private readonly List<DeviceConnectionInfo<NetworkConnectionInfo>> deviceConnectionInfos;
        public ReadOnlyCollection<DeviceConnectionInfo<NetworkConnectionInfo>> DeviceConnectionInfos
        {
            get
            {
                lock (devConInfosLock)
                {
                    return new List<DeviceConnectionInfo<NetworkConnectionInfo>>(deviceConnectionInfos).AsReadOnly();
                }
            }
        }
        private readonly object devConInfosLock = new object();

        #region IDisposable Support

        /// <summary>
        /// Keyed by each channel's local endpoint, so the receive handler can find the channel a
        /// message came in on.
        /// </summary>
        private readonly Dictionary<IPEndPoint, DeviceUdpChannel> udpChannels;

        private readonly IPEndPoint[] endPoints;
        private readonly CompositeDisposable udpObservableSubscriptions;
        /// <summary>
        /// Parallel to deviceConnectionInfos: index i holds when entry i was last seen. Every add,
        /// replace and removal therefore touches both lists under the lock.
        /// </summary>
        private readonly List<DateTime> lastUpdateTimes;

        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var udpChannel in udpChannels)
                        udpChannel.Value.Dispose();

                    udpObservableSubscriptions.Dispose();
                }

                _disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public NetDeviceFinder(params IPEndPoint[] endPoints)
        {
            deviceConnectionInfos = new List<DeviceConnectionInfo<NetworkConnectionInfo>>();

            udpChannels = new Dictionary<IPEndPoint, DeviceUdpChannel>();
            lastUpdateTimes = new List<DateTime>();

            this.endPoints = endPoints;

            udpObservableSubscriptions = new CompositeDisposable(endPoints.Length);
            for (int ii = 0; ii < endPoints.Length; ii++)
            {
                var udpChannel = new DeviceUdpChannel();

                // Each channel's messages go to UDPReceiveHandler. The subscription is kept so
                // Dispose can end it.
                var netMsgObserver = udpChannel.NetworkMessageObservable.SubscribeOn(NewThreadScheduler.Default).Subscribe(UDPReceiveHandler);
                udpObservableSubscriptions.Add(netMsgObserver);

                udpChannel.ConnectionInfo = new NetworkConnectionInfo(endPoints[ii], UdpBroadcastEndpoint);
                udpChannel.Connect();

                // The handler looks channels up by message.LocalEndPoint, so the key is the
                // endpoint the socket reports once connected rather than the one requested.
                udpChannels.Add((IPEndPoint)udpChannel.Client.Client.LocalEndPoint, udpChannel);
            }
        }

        public void FindDevices()
        {
            lock (devConInfosLock)
            {
                var utcNow = DateTime.UtcNow;
                int ii = 0;
                while (ii < deviceConnectionInfos.Count)
                {
                    // The test is strictly more than five minutes: an entry last seen 6 minutes
                    // ago is removed, and one seen exactly 5 minutes ago stays. ii advances only
                    // when nothing was removed, because RemoveAt shifts the next entry into index
                    // ii.
                    if (utcNow - lastUpdateTimes[ii] > TimeSpan.FromMinutes(5))
                    {
                        lastUpdateTimes.RemoveAt(ii);
                        deviceConnectionInfos.RemoveAt(ii);
                    }
                    else
                        ii++;
                }
            }

            //scan available devices
            var msgData = new HostAliveMessageData();
            // HostAlive is sent on every channel, and each failure is swallowed so one broken
            // interface does not stop the others. Replies come back later through
            // UDPReceiveHandler.
            foreach (var udpChannel in udpChannels.Values)
            {
                try
                {
                    udpChannel.SendHostAlive(msgData, null);
                }
                catch (Exception) { }
            }
        }

        private void UDPReceiveHandler(NetworkMessage message)
        {
            // Any failure, such as an undecodable payload, drops only this message rather than
            // propagating into the observable pipeline.
            try
            {
                DeviceUdpChannel udpChannel;
                if (!udpChannels.TryGetValue(message.LocalEndPoint, out udpChannel))
                    return;

                // Only DeviceAlive is handled; any other message ID is ignored.
                if (message.Message.ID == MessageID.DeviceAlive)
                {
                    // The reply is acknowledged before decoding, so even replies rejected below
                    // get DeviceAliveReceived.
                    udpChannel.Send(new Message(MessageID.DeviceAliveReceived, new byte[0]), message.RemoteEndPoint);

                    DeviceAliveMessageData msgData = DeviceAliveMessageDataFormatter.DefaultMessageFormatter.Deserialize(message.Message);

                    // This also guards the PortsAvailable[0] read below: a reply listing no ports
                    // is dropped, as is any reply with a nonzero channel type.
                    if (msgData.PortCount == 0 || msgData.ChannelType != 0)
                        return;

                    var deviceInfo = new DeviceInfo();
                    deviceInfo.ProductName = msgData.ProductName;
                    deviceInfo.ModelNumber = msgData.ModelNumber;
                    deviceInfo.SerialNumber = msgData.SerialNumber;
                    deviceInfo.DateOfManufacture = msgData.DateOfManufacture;
                    deviceInfo.HWVersion = msgData.HWVersion;

                    // Keeps the interface address the reply arrived on, with port 0. The remote
                    // end is the sender's address at its first advertised port.
                    var localEndPoint = new IPEndPoint(message.LocalEndPoint.Address, 0);
                    var remoteEndPoint = new IPEndPoint(message.RemoteEndPoint.Address, msgData.PortsAvailable[0]);

                    lock (devConInfosLock)
                    {
                        // Upsert by identity. A new device is appended with the current time. A
                        // known one has its endpoints and timestamp replaced at the same index,
                        // which keeps it from expiring.
                        var devInfoIndex = deviceConnectionInfos.FindIndex(x => DeviceInfoEqualityComparer.Default.Equals(x.DeviceInfo, deviceInfo));

                        var devConInfo = new DeviceConnectionInfo<NetworkConnectionInfo>(deviceInfo, new NetworkConnectionInfo(localEndPoint, remoteEndPoint));

                        if (devInfoIndex == -1)
                        {
                            deviceConnectionInfos.Add(devConInfo);
                            lastUpdateTimes.Add(DateTime.UtcNow);
                        }
                        else
                        {
                            deviceConnectionInfos[devInfoIndex] = devConInfo;
                            lastUpdateTimes[devInfoIndex] = DateTime.UtcNow;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
