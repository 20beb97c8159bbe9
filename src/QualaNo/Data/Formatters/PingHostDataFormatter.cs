/*
 * Packs PingHostData's TestWord into a 4-byte payload. IsResponse is not in the payload; it is
 * carried by the message ID, PingHostResponse or PingHost.
 */
using QualaNo.Messaging;
using System;
using System.Text;

namespace QualaNo.Data.Formatters {
	public class PingHostDataFormatter : IMessageFormatter<PingHostData> {
		public static readonly PingHostDataFormatter Default = new PingHostDataFormatter();
		private const int DataLength = 0x04;

		public static IMessageFormatter<PingHostData> DefaultMessageFormatter {
			get {
				return Default;
			}
		}

		Message IMessageFormatter<PingHostData>.Serialize(PingHostData data) {
			byte[] bytes = new byte[DataLength];
			
			Buffer.BlockCopy(BitConverter.GetBytes(data.TestWord), 0, bytes, 0, 4);

			// The flag picks the ID because the payload has no room for it.
			return new Message(data.IsResponse ? MessageID.PingHostResponse : MessageID.PingHost, bytes);
		}

		PingHostData IMessageFormatter<PingHostData>.Deserialize(Message message) {
			PingHostData retVal = new PingHostData();
			
			byte[] bytes = message.Payload;

			if (bytes.Length < DataLength) {
				throw new ArgumentException("The message payload is not long enough!", "payload");
			}

			// Rebuilt from the ID, so any ID other than PingHostResponse, including PingHost,
			// yields false.
			retVal.IsResponse = message.ID == MessageID.PingHostResponse;
			retVal.TestWord = BitConverter.ToUInt32(bytes, 0);

			return retVal;
		}
	}
}
