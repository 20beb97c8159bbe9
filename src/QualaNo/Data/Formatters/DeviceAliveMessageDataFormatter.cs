using QualaNo.Messaging;
using System;
using System.Text;

namespace QualaNo.Data.Formatters {
	/// <summary>
	/// Layout by byte offset: name 0–19, serial 20–27, model 28–43, date 44–52, HW 53–56, channel
	/// 57, port count 58, ports 59–90.
	/// </summary>
	public sealed class DeviceAliveMessageDataFormatter : IMessageFormatter<DeviceAliveMessageData> {
		/// <summary>
		/// Adds up to 91 bytes. The hard-coded offsets below must follow this sum.
		/// </summary>
		private const int DataLength =
			1 * 20 +  //Product Name field
			1 * 8 +  //Serial Number
			1 * 16 +  //Model Number
			1 * 9 +  //Date of manufacture
			1 * 4 +  //HW Version
			1 * 1 +  //Channel Type
			1 * 1 +  //Port Count
			2 * DeviceAliveMessageData.MaxPorts;  //PortsAvailable. 2 bytes per port
		public static readonly DeviceAliveMessageDataFormatter Default = new DeviceAliveMessageDataFormatter();

		public static IMessageFormatter<DeviceAliveMessageData> DefaultMessageFormatter {
			get {
				return Default;
			}
		}


		Message IMessageFormatter<DeviceAliveMessageData>.Serialize (DeviceAliveMessageData data) {
			// The buffer starts zeroed, so short or blank strings are null-padded, and an empty
			// field reads back as "".
			byte[] bytes = new byte [DataLength];

			//Pack the Product Name field
			if (!string.IsNullOrWhiteSpace(data.ProductName)) {
				// Non-ASCII characters become '?'. Longer strings are cut to the field width, and
				// a string that fills its field exactly has no null terminator.
				byte[] val = Encoding.ASCII.GetBytes(data.ProductName);
				Buffer.BlockCopy(val, 0, bytes, 0, Math.Min(20, val.Length));
			}
			
			//Pack the Serial Number field
			if (!string.IsNullOrWhiteSpace(data.SerialNumber)) {
				byte[] val = Encoding.ASCII.GetBytes(data.SerialNumber);
				Buffer.BlockCopy(val, 0, bytes, 20, Math.Min(8, val.Length));
			}

			//Pack the Model Number field
			if (!string.IsNullOrWhiteSpace(data.ModelNumber)) {
				byte[] val = Encoding.ASCII.GetBytes(data.ModelNumber);
				Buffer.BlockCopy(val, 0, bytes, 28, Math.Min(16, val.Length));
			}

			//Pack the Date of Manufacture field
			if (!string.IsNullOrWhiteSpace(data.DateOfManufacture)) {
				byte[] val = Encoding.ASCII.GetBytes(data.DateOfManufacture);
				Buffer.BlockCopy(val, 0, bytes, 44, Math.Min(9, val.Length));
			}

			//Pack the HW Version field
			if (!string.IsNullOrWhiteSpace(data.HWVersion)) {
				byte[] val = Encoding.ASCII.GetBytes(data.HWVersion);
				Buffer.BlockCopy(val, 0, bytes, 53, Math.Min(4, val.Length));
			}


			//Pack the Channel Type
			bytes [57] = data.ChannelType;
			//Pack the Port Count
			bytes [58] = data.PortCount;
			//Pack the Portsavailable 
			for (int i = 0; i < DeviceAliveMessageData.MaxPorts; i++) {
				// BitConverter uses the host's byte order, which is little-endian on the usual
				// platforms. All 16 slots are written even when PortCount is smaller.
				Buffer.BlockCopy(BitConverter.GetBytes(data.PortsAvailable [i]), 0, bytes, 59 + (i * 2), 2);
			}

			return new Message(MessageID.DeviceAlive, bytes);
		}

		DeviceAliveMessageData IMessageFormatter<DeviceAliveMessageData>.Deserialize(Message message) {
			DeviceAliveMessageData retVal = new DeviceAliveMessageData();

			byte[] bytes = message.Payload;

			//Validate that the message payload is of the proper length
			if (bytes.Length < DataLength) {
				throw new ArgumentException("The message payload is not long enough!", "payload");
			}

			// Trim removes the null padding at both ends, and any nulls in the middle remain.
			retVal.ProductName =  Encoding.ASCII.GetString(bytes, 0, 20).Trim('\0');
			retVal.SerialNumber = Encoding.ASCII.GetString(bytes, 20, 8).Trim('\0');
			retVal.ModelNumber=   Encoding.ASCII.GetString(bytes, 28, 16).Trim('\0');
			retVal.DateOfManufacture = Encoding.ASCII.GetString(bytes, 44, 9).Trim('\0');
			retVal.HWVersion =    Encoding.ASCII.GetString(bytes, 53, 4).Trim('\0');
			retVal.ChannelType = bytes [57];
			retVal.PortCount = bytes [58];
			// All slots are read no matter what PortCount says.
			for (int i = 0; i < retVal.PortsAvailable.Length; i++) {
				retVal.PortsAvailable [i] = BitConverter.ToUInt16(bytes, 59 + (i * 2));
			}


			return retVal;
		}
	}
}
