/*
 * Payload of a PingResponse message: a result code and a test value.
 */
using QualaNo.Data.Formatters;
using QualaNo.Messaging;

namespace QualaNo.Data {
	public enum PingResult : uint {
		InvalidType = 0,
		Success = 1
	}

	[MessageFormatter(typeof(PingResponseDataFormatter))]
	public class PingResponseData {
		/// <summary>
		/// A public field, not a property. It defaults to InvalidType (0) when the parameterless
		/// constructor is used.
		/// </summary>
		public PingResult Result;
		public uint TestDataInverse { get; set; }

		public PingResponseData() {

		}

		public PingResponseData(PingResult result, uint testDataInverse) {
			this.Result = result;
			this.TestDataInverse = testDataInverse;
		}
	}
}
