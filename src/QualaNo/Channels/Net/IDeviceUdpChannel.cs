/*
 * Declares the UDP device channel, which is addressed by a NetworkConnectionInfo just as the TCP
 * channel is.
 */
using ChannelsNet;

namespace QualaNo.Channels.Net
{
    public interface IDeviceUdpChannel : IChannel<NetworkConnectionInfo>
    {
    }
}
