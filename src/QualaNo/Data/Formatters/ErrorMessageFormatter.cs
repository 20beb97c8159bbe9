/*
 * Packs ErrorMessageData into a 9-byte Error payload. TransactionID goes in bytes 0–3, ErrorCode
 * in bytes 4–7 (both in BitConverter's machine byte order) and Severity in byte 8.
 */
using QualaNo.Messaging;
using System;
using System.Text;

namespace QualaNo.Data.Formatters {
	public class ErrorMessageFormatter : IMessageFormatter<ErrorMessageData> {
		public static readonly ErrorMessageFormatter Default = new ErrorMessageFormatter();

		private const int DataLength =
			4+4+1;

		public static IMessageFormatter<ErrorMessageData> DefaultMessageFormatter {
			get {
				return Default;
			}
		}

		Message IMessageFormatter<ErrorMessageData>.Serialize(ErrorMessageData data) {
			byte[] payload = new byte[DataLength];

			Buffer.BlockCopy(BitConverter.GetBytes(data.TransactionID), 0, payload, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(data.ErrorCode), 0, payload, 4, 4);
			// ErrorSeverity has byte as its underlying type, so this cast loses nothing.
			payload[8] = (byte)data.Severity;

			return new Message(MessageID.Error, payload);
		}

		ErrorMessageData IMessageFormatter<ErrorMessageData>.Deserialize(Message message) {
			ErrorMessageData retVal = new ErrorMessageData();
			byte[] payload = message.Payload;

			if (payload.Length < DataLength) {
				throw new ArgumentException("The message payload is not long enough!", "payload");
			}

			retVal.TransactionID = BitConverter.ToUInt32(payload, 0);
			retVal.ErrorCode = BitConverter.ToUInt32(payload, 4);
			// The byte is cast unchecked; a value above 2 yields an ErrorSeverity with no named
			// member rather than an exception.
			retVal.Severity = (ErrorSeverity)payload[8];
			
			return retVal;
		}
	}
}
