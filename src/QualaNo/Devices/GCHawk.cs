/*
 * Represents a GCH100 device, which DeviceFactory builds with a new MTP client taken from its
 * registered factory. That client is wrapped in a GchMtpChannel, and a GchUdpChannel and a
 * GchTcpChannel are created beside it. DeviceManager reaches the channels through IDevice to set
 * their connection info and connect them. The device owns all three channels and releases them on
 * an explicit Dispose.
 */
using System;
using QualaNo.Data;
using QualaNo.Channels.Mtp;
using QualaNo.Channels.Net;
using QualaNo.Channels.Mtp.Gch;
using QualaNo.Channels.Net.Gch;

namespace QualaNo.Devices
{
    public class GCHawk : IDevice
    {
        public DeviceInfo DeviceInfo { get; }
        public DeviceProductType ProductType { get; }
        public DeviceModelType ModelType { get; }
        private readonly GchMtpChannel mtpChannel;

        public GchMtpChannel Mtp => mtpChannel;

        /// <summary>
        /// The IDevice members return the same objects as the typed properties, so callers using
        /// either view share one channel's state.
        /// </summary>
        IDeviceMtpChannel IDevice.Mtp => Mtp;

        private readonly GchUdpChannel udpChannel;
        public GchUdpChannel Udp => udpChannel;

        IDeviceUdpChannel IDevice.Udp => udpChannel;

        private readonly GchTcpChannel tcpChannel;
        public GchTcpChannel Tcp => tcpChannel;

        IDeviceTcpChannel IDevice.Tcp => tcpChannel;

        internal GCHawk(DeviceInfo deviceInfo, DeviceProductType productType, DeviceModelType modelType, ChannelsNet.Mtp.IMTPChannel mtpClient)
        {
            DeviceInfo = deviceInfo;
            // Both values are kept as DeviceFactory passes them; it derived them from deviceInfo.
            ProductType = productType;
            ModelType = modelType;
            mtpChannel = new GchMtpChannel(mtpClient);
            udpChannel = new GchUdpChannel();
            tcpChannel = new GchTcpChannel();
        }

        #region IDisposable Support
        private bool disposed;

        ~GCHawk()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A repeated call returns at once. The finalizer passes false so the channels, which may
        /// already be finalized, are left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                mtpChannel.Dispose();
                udpChannel.Dispose();
                tcpChannel.Dispose();
            }

            disposed = true;
        }
        #endregion
    }
}
