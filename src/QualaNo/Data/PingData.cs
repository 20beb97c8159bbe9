/*
 * Payload of a Ping message: a ping type and a test value.
 */
using QualaNo.Data.Formatters;
using QualaNo.Messaging;

namespace QualaNo.Data {
	public enum PingType : uint {
		Ping =		0x00000001
	}

	[MessageFormatter(typeof(PingDataFormatter))]
	public class PingData {
		public PingType PingType { get; set; }
		public uint TestData { get; set; }

		/// <summary>
		/// Leaves PingType at 0, which is not a named member of PingType.
		/// </summary>
		public PingData() {

		}

		public PingData(PingType pingType, uint testData) {
			this.PingType = pingType;
			this.TestData = testData;
		}
	}
}
