/*
 * Host identity sent as a HostAlive message. The formatter stores at most 20, 20 and 8 ASCII bytes
 * of these strings.
 */
using QualaNo.Data.Formatters;
using QualaNo.Messaging;

namespace QualaNo.Data {
	[MessageFormatter(typeof(HostAliveMessageDataFormatter))]
	public class HostAliveMessageData {
		public string ProductName { get; set; }
		public string TargetName { get; set; }
		public string SerialNumber { get; set; }
		public byte GroupNumber { get; set; }

		/// <summary>
		/// Strings start empty, so serializing an untouched instance writes all-zero text fields.
		/// </summary>
		public HostAliveMessageData () {
			this.ProductName = string.Empty;
			this.TargetName = string.Empty;
			this.SerialNumber = string.Empty;
		}
	}
}
