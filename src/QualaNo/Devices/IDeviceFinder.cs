/*
 * FindDevices scans, and DeviceConnectionInfos then reports each found device's identity and
 * connection details.
 */
using System.Collections.ObjectModel;

namespace QualaNo.Devices
{
    public interface IDeviceFinder<TConnectionInfo>
    {
        ReadOnlyCollection<DeviceConnectionInfo<TConnectionInfo>> DeviceConnectionInfos { get; }
        void FindDevices();
    }
}
