/*
 * Defines the error message payload and its acknowledgement, which each carry a TransactionID, and
 * the byte-sized severity levels.
 */
using QualaNo.Data.Formatters;
using QualaNo.Messaging;
using System;

namespace QualaNo.Data {
	public enum ErrorSeverity : byte {
		Minor,
		Major,
		Assert
	}

	[MessageFormatter(typeof(ErrorMessageAckFormatter))]
	public class ErrorMessageAckData {
		public uint TransactionID {get;set;}

		public ErrorMessageAckData(uint transactionID) {
			this.TransactionID = transactionID;
		}

		public ErrorMessageAckData() {

		}
	}

	[MessageFormatter(typeof(ErrorMessageFormatter))]
	public class ErrorMessageData{
		public uint TransactionID { get; set; }
		public uint ErrorCode { get; set; }
		public ErrorSeverity Severity { get; set; }

		/// <summary>
		/// Splits ErrorCode into a letter for the hundreds and the remainder as decimal digits. For
		/// 512 that gives hundreds 5 and char 69 'E', so "E12". The remainder is not padded, so 503
		/// gives "E3", and codes under 100 use char 64 '@'.
		/// </summary>
		public string ErrorString {
			get {
				uint hundreds = this.ErrorCode / 100;
				string remainder = Convert.ToString(this.ErrorCode - (hundreds * 100));
				return ((char)(hundreds+64)).ToString() + 
					remainder;
			}
		}

		public ErrorMessageData() {
		}
	}
}
