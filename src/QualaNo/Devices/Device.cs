/*
 * Represents one discovered unit. It wraps the supplied MTP client in a DeviceMtpChannel, creates
 * its own UDP and TCP channels, and disposes all three when it is disposed.
 */
using System;
using QualaNo.Data;
using QualaNo.Channels.Mtp;
using QualaNo.Channels.Net;

namespace QualaNo.Devices
{
    /// <summary>
    /// Fallback device that DeviceFactory builds for every model other than TORDEVELBeta,
    /// TORDEVEL100 and GCH100. It owns its three channels and disposes them.
    /// </summary>
    public class Device : IDevice
    {
        public DeviceInfo DeviceInfo { get; }
        public DeviceProductType ProductType { get; }
        public DeviceModelType ModelType { get; }
        private readonly DeviceMtpChannel mtpChannel;

        public DeviceMtpChannel Mtp => mtpChannel;

        /// <summary>
        /// The explicit IDevice members return the same instances as the typed public properties.
        /// The constructor always assigns all three, so DeviceManager's null checks on Mtp, Tcp and
        /// Udp pass for this class.
        /// </summary>
        IDeviceMtpChannel IDevice.Mtp => Mtp;

        private readonly DeviceUdpChannel udpChannel;
        public DeviceUdpChannel Udp => udpChannel;

        IDeviceUdpChannel IDevice.Udp => udpChannel;

        private readonly DeviceTcpChannel tcpChannel;
        public DeviceTcpChannel Tcp => tcpChannel;

        IDeviceTcpChannel IDevice.Tcp => tcpChannel;

        internal Device(DeviceInfo deviceInfo, DeviceProductType productType, DeviceModelType modelType, ChannelsNet.Mtp.IMTPChannel mtpClient)
        {
            DeviceInfo = deviceInfo;
            ProductType = deviceInfo.GetDeviceProductType();
            ModelType = deviceInfo.GetDeviceModelType();
            mtpChannel = new DeviceMtpChannel(mtpClient);
            udpChannel = new DeviceUdpChannel();
            tcpChannel = new DeviceTcpChannel();
        }

        #region IDisposable Support
        private bool disposed;

        ~Device()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body runs once, and later calls return at the flag check. Channels are released only
        /// on the explicit Dispose path. The finalizer's call with disposing false just sets the
        /// flag and leaves the channel objects to their own finalization.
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
