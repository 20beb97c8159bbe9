/*
 * Payload of a PingHost or PingHostResponse message. IsResponse selects which ID the formatter
 * uses.
 */
using QualaNo.Data.Formatters;
using QualaNo.Messaging;

namespace QualaNo.Data {
	[MessageFormatter(typeof(PingHostDataFormatter))]
	public class PingHostData {
		public bool IsResponse { get; set; }
		public uint TestWord {get;set;}

		public PingHostData() {

		}

		public PingHostData(bool isResponse, uint testWord) {
			this.IsResponse = isResponse;
			this.TestWord = testWord;
		}
	}
}
