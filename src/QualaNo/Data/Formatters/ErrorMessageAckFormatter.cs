/*
 * Packs ErrorMessageAckData into a 4-byte ErrorAck payload that holds TransactionID in
 * BitConverter's machine byte order. Deserialize reads the same 4 bytes back.
 */
using QualaNo.Messaging;
using System;
using System.Text;

namespace QualaNo.Data.Formatters {
	internal class ErrorMessageAckFormatter : IMessageFormatter<ErrorMessageAckData> {
		public static readonly ErrorMessageAckFormatter Default = new ErrorMessageAckFormatter();

		private const int DataLength =
			4;

		public static IMessageFormatter<ErrorMessageAckData> DefaultMessageFormatter {
			get {
				return Default;
			}
		}

		/// <summary>
		/// Only reachable through the interface because the implementation is explicit, which is
		/// why DefaultMessageFormatter exposes it as IMessageFormatter.
		/// </summary>
		Message IMessageFormatter<ErrorMessageAckData>.Serialize(ErrorMessageAckData data) {
			byte[] payload = new byte[DataLength];

			Buffer.BlockCopy(BitConverter.GetBytes(data.TransactionID), 0, payload, 0, 4);

			return new Message(MessageID.ErrorAck, payload);
		}

		ErrorMessageAckData IMessageFormatter<ErrorMessageAckData>.Deserialize(Message message) {
			ErrorMessageAckData retVal = new ErrorMessageAckData();
			byte[] payload = message.Payload;

			// Longer payloads are accepted and bytes after the first 4 are ignored; shorter ones
			// throw before any read.
			if (payload.Length < DataLength) {
				throw new ArgumentException("The message payload is not long enough!", "payload");
			}

			retVal.TransactionID = BitConverter.ToUInt32(payload, 0);
			
			return retVal;
		}
	}
}
