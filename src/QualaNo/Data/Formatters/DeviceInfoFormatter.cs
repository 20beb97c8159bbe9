using QualaNo.Messaging;
using System;
using System.Text;

namespace QualaNo.Data.Formatters {
	/// <summary>
	/// Reads the same first 57 bytes as the DeviceAlive layout.
	/// </summary>
	public class DeviceInfoFormatter : IMessageFormatter<DeviceInfo> {
		public static readonly DeviceInfoFormatter Default = new DeviceInfoFormatter();

		/// <summary>
		/// Adds up to 57 bytes, using the same offsets as the first fields of
		/// DeviceAliveMessageDataFormatter.
		/// </summary>
		private const int DataLength =
			1 * 20 + //Product Name
			1 * 8 +  //Serial Number
			1 * 16 +  //Model Number
			1 * 9 +  //Date of manufacture
			1 * 4;  //HW Version


		public static IMessageFormatter<DeviceInfo> DefaultMessageFormatter {
			get {
				return Default;
			}
		}


		Message IMessageFormatter<DeviceInfo>.Serialize(DeviceInfo data) {
			// This type is only decoded, never sent.
			throw new NotSupportedException("Serializing DeviceInfo is not supported.");
		}

		DeviceInfo IMessageFormatter<DeviceInfo>.Deserialize(Message message)
		{
			DeviceInfo retVal = new DeviceInfo();
			byte[] bytes = message.Payload;

			// Only the 57 identity bytes are required, so a full 91-byte DeviceAlive payload also
			// decodes here.
			if (bytes.Length < DataLength) {
				throw new ArgumentException("The message payload is not long enough to deserialize into DeviceInfo", "Payload");
			}

			// Offsets must match the DataLength sum above; Trim drops null padding.
			retVal.ProductName = Encoding.ASCII.GetString(bytes, 0, 20).Trim('\0');
			retVal.SerialNumber = Encoding.ASCII.GetString(bytes, 20, 8).Trim('\0');
			retVal.ModelNumber = Encoding.ASCII.GetString(bytes, 28, 16).Trim('\0');
			retVal.DateOfManufacture = Encoding.ASCII.GetString(bytes, 44, 9).Trim('\0');
			retVal.HWVersion = Encoding.ASCII.GetString(bytes, 53, 4).Trim('\0');

			return retVal;
		}
	}
}
