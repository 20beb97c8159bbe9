/*
 * A UDP channel that adds nothing to DeviceUdpChannel.
 */
using System.Net.Sockets;

using QualaNo.Messaging;
using System.Linq.Expressions;

namespace QualaNo.Channels.Net.Tordevel
{
    public class TordevelUdpChannel : DeviceUdpChannel
    {
    }
}
