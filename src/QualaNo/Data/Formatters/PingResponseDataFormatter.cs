/*
 * Packs PingResponseData into an 8-byte PingResponse payload. Result is written as a uint at bytes
 * 0–3 and TestDataInverse at bytes 4–7, in BitConverter's machine byte order.
 */
using QualaNo.Messaging;
using System;
using System.Text;

namespace QualaNo.Data.Formatters {
	public class PingResponseDataFormatter : IMessageFormatter<PingResponseData> {
		public static readonly PingResponseDataFormatter Default = new PingResponseDataFormatter();
		private const int DataLength = 0x08;

		Message IMessageFormatter<PingResponseData>.Serialize(PingResponseData data) {
			byte[] bytes = new byte[DataLength];

			Buffer.BlockCopy(BitConverter.GetBytes((uint)data.Result), 0, bytes, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(data.TestDataInverse), 0, bytes, 4, 4);

			return new Message(MessageID.PingResponse, bytes);
		}

		PingResponseData IMessageFormatter<PingResponseData>.Deserialize(Message message) {
			PingResponseData retVal = new PingResponseData();

			byte[] bytes = message.Payload;

			if (bytes.Length < DataLength) {
				throw new ArgumentException("The message payload is not long enough!", "payload");
			}

			// Unchecked cast: values other than 0 and 1 become unnamed PingResult members.
			retVal.Result = (PingResult)BitConverter.ToUInt32(bytes, 0);
			retVal.TestDataInverse = BitConverter.ToUInt32(bytes, 4);

			return retVal;
		}
	}
}
