/*
 * Declares the TCP device channel, a channel whose connection info is a NetworkConnectionInfo
 * holding local and remote endpoints.
 */
using ChannelsNet;

namespace QualaNo.Channels.Net
{
    public interface IDeviceTcpChannel : IChannel<NetworkConnectionInfo>
    {
    }
}
