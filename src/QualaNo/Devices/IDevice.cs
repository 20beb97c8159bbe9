/*
 * A device's identity plus its MTP, TCP and UDP channels; DeviceManager treats a null channel as
 * that transport being absent.
 */
using System;
using QualaNo.Data;
using QualaNo.Channels.Mtp;
using QualaNo.Channels.Net;

namespace QualaNo.Devices
{
    public interface IDevice : IDisposable
    {
        DeviceInfo DeviceInfo { get; }
        DeviceProductType ProductType { get; }
        DeviceModelType ModelType { get; }

        IDeviceMtpChannel Mtp { get; }
        IDeviceTcpChannel Tcp { get; }
        IDeviceUdpChannel Udp { get; }
    }
}
