/*
 * Declares the MTP device channel, a channel whose connection info is a string name.
 */
using ChannelsNet;

namespace QualaNo.Channels.Mtp
{
    public interface IDeviceMtpChannel : IChannel<string>
    {
    }
}
