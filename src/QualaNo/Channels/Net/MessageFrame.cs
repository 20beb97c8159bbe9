using System;
using System.IO;
using System.Threading.Tasks;

using QualaNo.Messaging;

namespace QualaNo.Channels.Net
{
    /// <summary>
    /// Frames a message on TCP and UDP as ushort ID, ushort payload length, then the payload, in
    /// BitConverter order like the formatters.
    /// </summary>
    internal static class MessageFrame
    {
        private const int HeaderLength = 4;

        public static byte[] GetBytes(Message message)
        {
            var bytes = new byte[HeaderLength + message.Payload.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(message.ID), 0, bytes, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)message.Payload.Length), 0, bytes, 2, 2);
            Buffer.BlockCopy(message.Payload, 0, bytes, HeaderLength, message.Payload.Length);
            return bytes;
        }

        /// <summary>
        /// Reads the message a datagram holds; null when it is shorter than its header says.
        /// </summary>
        public static Message Parse(byte[] datagram)
        {
            if (datagram.Length < HeaderLength) return null;
            var payload = new byte[BitConverter.ToUInt16(datagram, 2)];
            if (datagram.Length < HeaderLength + payload.Length) return null;
            Buffer.BlockCopy(datagram, HeaderLength, payload, 0, payload.Length);
            return new Message(BitConverter.ToUInt16(datagram, 0), payload);
        }

        /// <summary>
        /// Reads the next message from a stream; throws EndOfStreamException when the stream ends.
        /// </summary>
        public static async Task<Message> ReadAsync(Stream stream)
        {
            var header = new byte[HeaderLength];
            await stream.ReadExactlyAsync(header, 0, HeaderLength).ConfigureAwait(false);
            var payload = new byte[BitConverter.ToUInt16(header, 2)];
            await stream.ReadExactlyAsync(payload, 0, payload.Length).ConfigureAwait(false);
            return new Message(BitConverter.ToUInt16(header, 0), payload);
        }
    }
}
