using System;

namespace QualaNo.Devices
{
    /// <summary>
    /// Finds devices attached over MTP; the connection info is the MTP device id.
    /// </summary>
    public interface IMtpDeviceFinder : IDeviceFinder<string>, IDisposable
    {
    }
}
