using QualaNo.Data.Formatters;
using QualaNo.Messaging;

namespace QualaNo.Data {
	/// <summary>
	/// Serialized as a fixed 91-byte payload; PortsAvailable always has MaxPorts entries, because
	/// the formatter writes and reads every one of them regardless of PortCount.
	/// </summary>
	[MessageFormatter(typeof(DeviceAliveMessageDataFormatter))]
	public class DeviceAliveMessageData {
		/// <summary>
		/// Fixes both the array size and the 2-byte-per-port tail of the payload, so changing it
		/// changes the wire length.
		/// </summary>
		internal const int MaxPorts = 16;

		public string ProductName { get; set; }
		public string SerialNumber { get; set; }
		public string ModelNumber { get; set; }
		public string DateOfManufacture { get; set; }
		public string HWVersion { get; set; }
		public byte ChannelType { get; set; }
		public byte PortCount { get; set; }
		public ushort[] PortsAvailable { get; }

		public DeviceAliveMessageData () {
			this.ProductName = string.Empty;
			this.SerialNumber = string.Empty;
			this.ModelNumber = string.Empty;
			this.DateOfManufacture = string.Empty;
			this.HWVersion = string.Empty;
			// Allocated once and exposed without a setter, so callers fill it in place; unused
			// slots stay 0.
			this.PortsAvailable = new ushort [DeviceAliveMessageData.MaxPorts];
		}
	}
}
