/*
 * Packs HostAliveMessageData into a 49-byte HostAlive payload. ProductName sits at bytes 0–19,
 * TargetName at 20–39, SerialNumber at 40–47 and GroupNumber at 48. Strings are ASCII-encoded,
 * truncated to their field and zero-padded. Null or whitespace-only strings leave the field all
 * zeros. Deserialize strips NUL padding, so such fields come back as empty strings.
 */
using QualaNo.Messaging;
using System;
using System.Text;

namespace QualaNo.Data.Formatters {
	public class HostAliveMessageDataFormatter : IMessageFormatter<HostAliveMessageData> {
		/// <summary>
		/// Typed as the interface because both methods are explicit implementations and can only be
		/// called through IMessageFormatter.
		/// </summary>
		public static readonly IMessageFormatter<HostAliveMessageData> Default = new HostAliveMessageDataFormatter();

		private const int DataLength =
			1 * 20 +  //Product Name field
			1 * 20 +  //Target Name field
			1 * 8 +  //Serial Number
			1; //Group Number


		public static IMessageFormatter<HostAliveMessageData> DefaultMessageFormatter {
			get {
				return Default;
			}
		}


		Message IMessageFormatter<HostAliveMessageData>.Serialize (HostAliveMessageData data) {
			byte[] bytes = new byte[DataLength];

			//Pack the Product Name field
			if (!string.IsNullOrWhiteSpace(data.ProductName)) {
				byte[] val = Encoding.ASCII.GetBytes(data.ProductName);
				// Math.Min truncates: a 25-character name keeps its first 20 bytes, and a
				// 5-character one leaves bytes 5–19 zero. Encoding.ASCII turns non-ASCII
				// characters into '?'.
				Buffer.BlockCopy(val, 0, bytes, 0, Math.Min(20, val.Length));
			}

			//Pack the TargetName field
			if (!string.IsNullOrWhiteSpace(data.TargetName)) {
				byte[] val = Encoding.ASCII.GetBytes(data.TargetName);
				Buffer.BlockCopy(val, 0, bytes, 20, Math.Min(20, val.Length));
			}

			//Pack the Serial Number field
			if (!string.IsNullOrWhiteSpace(data.SerialNumber)) {
				byte[] val = Encoding.ASCII.GetBytes(data.SerialNumber);
				Buffer.BlockCopy(val, 0, bytes, 40, Math.Min(8, val.Length));
			}

			//Pack the group number
			bytes[48] = data.GroupNumber;

			return new Message(MessageID.HostAlive, bytes);
		}

		HostAliveMessageData IMessageFormatter<HostAliveMessageData>.Deserialize(Message message) {
			HostAliveMessageData retVal = new HostAliveMessageData();

			byte[] bytes = message.Payload;

			//Validate that the message payload is of the proper length
			if (bytes.Length < DataLength) {
				throw new ArgumentException("The message payload is not long enough!", "payload");
			}

			// Only NUL is trimmed, so spaces the sender wrote stay part of the string.
			retVal.ProductName = Encoding.ASCII.GetString(bytes, 0, 20).Trim('\0');
			retVal.TargetName = Encoding.ASCII.GetString(bytes, 20, 20).Trim('\0');
			retVal.SerialNumber = Encoding.ASCII.GetString(bytes, 40, 8).Trim('\0');
			retVal.GroupNumber = bytes[48];
			
			return retVal;
		}
	}
}
