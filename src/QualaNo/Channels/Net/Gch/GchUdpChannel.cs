/*
 * Declares a UDP device channel that adds no members to its base.
 */
namespace QualaNo.Channels.Net.Gch
{
    public class GchUdpChannel
        : DeviceUdpChannel
    {

    }
}
