/*
 * An immutable pair of a device's identity and the details needed to reach it.
 */
using System;
using QualaNo.Data;

namespace QualaNo.Devices
{
    public class DeviceConnectionInfo<TConnectionInfo>
    {
        public DeviceInfo DeviceInfo { get; }
        public TConnectionInfo ConnectionInfo { get; }

        public DeviceConnectionInfo(DeviceInfo deviceInfo, TConnectionInfo connectionInfo)
        {
            if (deviceInfo == null) throw new ArgumentNullException(nameof(deviceInfo));
            // default(T) is null only for reference and nullable types, so null is rejected for
            // those; a value-type argument skips the check.
            if (default(TConnectionInfo) == null && connectionInfo == null) throw new ArgumentNullException(nameof(connectionInfo));

            DeviceInfo = deviceInfo;
            ConnectionInfo = connectionInfo;
        }
    }
}
