/*
 * Immutable value type pairing a received byte buffer with its local and remote endpoints, with
 * equality over all three.
 */
using System;
using System.Net;

namespace ChannelsNet.Net
{
    public struct NetworkReceiveResult : IEquatable<NetworkReceiveResult>
    {
        public byte[] Buffer { get; }
        public IPEndPoint LocalEndPoint { get; }
        public IPEndPoint RemoteEndPoint { get; }

        public NetworkReceiveResult(byte[] buffer, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            Buffer = buffer;
            LocalEndPoint = localEndPoint;
            RemoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// The buffer's hash is its reference hash, matching the reference comparison in Equals; a
        /// null buffer gives 0 without reading the endpoints.
        /// </summary>
        public override int GetHashCode()
        {
            if (Buffer == null) return 0;
            else return Buffer.GetHashCode() ^ RemoteEndPoint.GetHashCode() ^ LocalEndPoint.GetHashCode();
        }
        public override bool Equals(Object obj)
        {
            if (!(obj is NetworkReceiveResult))
                return false;
            return Equals((NetworkReceiveResult)obj);
        }

        /// <summary>
        /// object.Equals compares arrays by reference, so results holding identical bytes in
        /// different arrays are unequal; a null field equals only null.
        /// </summary>
        public bool Equals(NetworkReceiveResult other)
        {
            return object.Equals(Buffer, other.Buffer) &&
                   object.Equals(LocalEndPoint, other.LocalEndPoint) &&
                   object.Equals(RemoteEndPoint, other.RemoteEndPoint);
        }

        /// <summary>
        /// Both operators forward to the typed Equals and share its reference comparison of Buffer.
        /// </summary>
        public static bool operator ==(NetworkReceiveResult left, NetworkReceiveResult right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NetworkReceiveResult left, NetworkReceiveResult right)
        {
            return !left.Equals(right);
        }
    } //struct NetworkReceiveResult
}
