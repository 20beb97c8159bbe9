/*
 * Packs PingData into an 8-byte Ping payload. PingType is written as a uint at bytes 0–3 and
 * TestData at bytes 4–7, both in BitConverter's machine byte order.
 */
using QualaNo.Messaging;
using System;
using System.Text;

namespace QualaNo.Data.Formatters {
	public class PingDataFormatter : IMessageFormatter<PingData> {
		public static readonly PingDataFormatter Default = new PingDataFormatter();
		private const int DataLength = 0x08;

		public static IMessageFormatter<PingData> DefaultMessageFormatter {
			get {
				return Default;
			}
		}

		Message IMessageFormatter<PingData>.Serialize(PingData data) {
			byte[] bytes = new byte[DataLength];

			Buffer.BlockCopy(BitConverter.GetBytes((uint)data.PingType), 0, bytes, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(data.TestData), 0, bytes, 4, 4);

			return new Message(MessageID.Ping, bytes);
		}

		PingData IMessageFormatter<PingData>.Deserialize(Message message) {
			PingData retVal = new PingData();

			byte[] bytes = message.Payload;

			// Extra bytes beyond 8 are ignored.
			if (bytes.Length < DataLength) {
				throw new ArgumentException("The message payload is not long enough!", "payload");
			}

			// Unchecked cast: any uint is accepted, including values with no PingType member.
			retVal.PingType = (PingType)BitConverter.ToUInt32(bytes, 0);
			retVal.TestData = BitConverter.ToUInt32(bytes, 4);

			return retVal;
		}
	}
}
