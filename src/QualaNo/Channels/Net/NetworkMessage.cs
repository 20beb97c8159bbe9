using System.Net;

using QualaNo.Messaging;

namespace QualaNo.Channels.Net
{
    /// <summary>
    /// A received message with the local endpoint it arrived on and the remote endpoint it came
    /// from.
    /// </summary>
    public class NetworkMessage
    {
        public Message Message { get; }
        public IPEndPoint LocalEndPoint { get; }
        public IPEndPoint RemoteEndPoint { get; }

        public NetworkMessage(Message message, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            Message = message;
            LocalEndPoint = localEndPoint;
            RemoteEndPoint = remoteEndPoint;
        }
    }
}
