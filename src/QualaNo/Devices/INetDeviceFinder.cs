using System;
using QualaNo.Channels.Net;

namespace QualaNo.Devices
{
    /// <summary>
    /// Finds devices on the network; the connection info is the local and remote endpoint pair.
    /// </summary>
    public interface INetDeviceFinder : IDeviceFinder<NetworkConnectionInfo>, IDisposable
    {
    }
}
