using System.Net;

namespace QualaNo.Channels.Net
{
    /// <summary>
    /// The local endpoint a channel binds to and the remote endpoint it talks to. Two values are
    /// equal when both endpoints are.
    /// </summary>
    public struct NetworkConnectionInfo
    {
        public IPEndPoint LocalEndPoint { get; }
        public IPEndPoint RemoteEndPoint { get; }

        public NetworkConnectionInfo(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            LocalEndPoint = localEndPoint;
            RemoteEndPoint = remoteEndPoint;
        }
    }
}
