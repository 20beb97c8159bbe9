/*
 * Represents a TORDEVELBeta or TORDEVEL100 device; DeviceFactory builds this class for both models
 * and hands it a new MTP client from its registered factory. The client is wrapped in a
 * TordevelMtpChannel, and a TordevelUdpChannel and a TordevelTcpChannel are created with it.
 * DeviceManager sets their connection info and connects them through the IDevice members. The
 * device owns all three channels and disposes them together.
 */
using System;
using QualaNo.Data;
using QualaNo.Channels.Mtp;
using QualaNo.Channels.Net;
using QualaNo.Channels.Mtp.Tordevel;
using QualaNo.Channels.Net.Tordevel;

namespace QualaNo.Devices
{
    public class GCQuad : IDevice
    {
        public DeviceInfo DeviceInfo { get; }
        public DeviceProductType ProductType { get; }
        public DeviceModelType ModelType { get; }
        private readonly TordevelMtpChannel mtpChannel;

        public TordevelMtpChannel Mtp => mtpChannel;

        /// <summary>
        /// Explicit IDevice members hand out the same channel instances as the typed properties.
        /// </summary>
        IDeviceMtpChannel IDevice.Mtp => Mtp;

        private readonly TordevelUdpChannel udpChannel;
        public TordevelUdpChannel Udp => udpChannel;

        IDeviceUdpChannel IDevice.Udp => udpChannel;

        private readonly TordevelTcpChannel tcpChannel;
        public TordevelTcpChannel Tcp => tcpChannel;

        IDeviceTcpChannel IDevice.Tcp => tcpChannel;

        internal GCQuad(DeviceInfo deviceInfo, DeviceProductType productType, DeviceModelType modelType, ChannelsNet.Mtp.IMTPChannel mtpClient)
        {
            DeviceInfo = deviceInfo;
            // Both values come from DeviceFactory, which read them from deviceInfo before choosing
            // this class.
            ProductType = productType;
            ModelType = modelType;
            mtpChannel = new TordevelMtpChannel(mtpClient);
            udpChannel = new TordevelUdpChannel();
            tcpChannel = new TordevelTcpChannel();
        }

        #region IDisposable Support
        private bool disposed;

        ~GCQuad()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Channels are released only when disposing is true. The disposed flag makes every later
        /// call do nothing.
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
