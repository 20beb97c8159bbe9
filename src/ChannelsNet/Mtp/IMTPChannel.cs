/*
 * Declares a device channel whose connection info is a string. The channel reports whether it is
 * connected, moves data by filename or by numeric command and object id, and lists device ids.
 * Transfer calls return an HResult, and GetLastResponseCode reports a separate protocol response
 * code. The response-code enum lists standard codes, extension codes and vendor codes, and some
 * vendor codes reuse standard numbers.
 */
using System;
using CommonNet.Interop;

namespace ChannelsNet.Mtp
{
	/// <summary>
	/// Gets ConnectionInfo, Connect and Disconnect from IChannel with string connection info, and
	/// Dispose from IDisposable.
	/// </summary>
	public interface IMTPChannel: IChannel<string>, IDisposable
	{
		bool IsConnected { get; }
		HResult SendData(Guid content, Guid format, byte[] data, string filename);
		/// <summary>
		/// The bytes come back through the out parameter, because the return value is the HResult.
		/// </summary>
		HResult RetrieveData(string filename, out byte[] data);
		HResult DeleteContent(string filename);
		HResult ContentExists(string filename, out bool found);
		/// <summary>
		/// Addresses data by command and object id instead of by filename.
		/// </summary>
		HResult RetrieveObject(uint command, uint object_id, out byte[] object_buffer);
		HResult SendObject(uint command, uint object_id, byte[] object_buffer);
		/// <summary>
		/// Returns an MTPResponseCode, which is a different kind of status from the HResult the
		/// other methods return.
		/// </summary>
		MTPResponseCode GetLastResponseCode();
		string[] GetDeviceIds();
	}

	/// <summary>
	/// Standard codes start at 0x2000, extension codes at 0xA801 and vendor codes at 0xA000.
	/// </summary>
	public enum MTPResponseCode : uint
	{
		NULL = 0x0000,
		MTP_RESPONSE_UNDEFINED = 0x2000,
		MTP_RESPONSE_OK = 0x2001,
		MTP_RESPONSE_GENERAL_ERROR = 0x2002,
		MTP_RESPONSE_SESSION_NOT_OPEN = 0x2003,
		MTP_RESPONSE_INVALID_TRANSACTION_ID = 0x2004,
		MTP_RESPONSE_OPERATION_NOT_SUPPORTED = 0x2005,
		MTP_RESPONSE_PARAMETER_NOT_SUPPORTED = 0x2006,
		MTP_RESPONSE_INCOMPLETE_TRANSFER = 0x2007,
		MTP_RESPONSE_INVALID_STORAGE_ID = 0x2008,
		MTP_RESPONSE_INVALID_OBJECT_HANDLE = 0x2009,
		MTP_RESPONSE_DEVICE_PROP_NOT_SUPPORTED = 0x200A,
		MTP_RESPONSE_INVALID_OBJECT_FORMAT_CODE = 0x200B,
		MTP_RESPONSE_STORAGE_FULL = 0x200C,
		MTP_RESPONSE_OBJECT_WRITE_PROTECTED = 0x200D,
		MTP_RESPONSE_STORE_READ_ONLY = 0x200E,
		MTP_RESPONSE_ACCESS_DENIED = 0x200F,
		MTP_RESPONSE_NO_THUMBNAIL_PRESENT = 0x2010,
		MTP_RESPONSE_SELF_TEST_FAILED = 0x2011,
		MTP_RESPONSE_PARTIAL_DELETION = 0x2012,
		MTP_RESPONSE_STORE_NOT_AVAILABLE = 0x2013,
		MTP_RESPONSE_SPECIFICATION_BY_FORMAT_UNSUPPORTED = 0x2014,
		MTP_RESPONSE_NO_VALID_OBJECT_INFO = 0x2015,
		MTP_RESPONSE_INVALID_CODE_FORMAT = 0x2016,
		MTP_RESPONSE_UNKNOWN_VENDOR_CODE = 0x2017,
		MTP_RESPONSE_CAPTURE_ALREADY_TERMINATED = 0x2018,
		MTP_RESPONSE_DEVICE_BUSY = 0x2019,
		MTP_RESPONSE_INVALID_PARENT_OBJECT = 0x201A,
		MTP_RESPONSE_INVALID_DEVICE_PROP_FORMAT = 0x201B,
		MTP_RESPONSE_INVALID_DEVICE_PROP_VALUE = 0x201C,
		MTP_RESPONSE_INVALID_PARAMETER = 0x201D,
		MTP_RESPONSE_SESSION_ALREADY_OPEN = 0x201E,
		MTP_RESPONSE_TRANSACTION_CANCELLED = 0x201F,
		MTP_RESPONSE_SPECIFICATION_OF_DESTINATION_UNSUPPORTED = 0x2020,
		
		MTP_RESPONSE_INVALID_OBJECT_PROP_CODE = 0xA801,
		MTP_RESPONSE_INVALID_OBJECT_PROP_FORMAT = 0xA802,
		MTP_RESPONSE_INVALID_OBJECT_PROP_VALUE = 0xA803,
		MTP_RESPONSE_INVALID_OBJECT_REFERENCE = 0xA804,
		MTP_RESPONSE_GROUP_NOT_SUPPORTED = 0xA805,
		MTP_RESPONSE_INVALID_DATASET = 0xA806,
		MTP_RESPONSE_SPECIFICATION_BY_GROUP_UNSUPPORTED = 0xA807,
		MTP_RESPONSE_SPECIFICATION_BY_DEPTH_UNSUPPORTED = 0xA808,
		MTP_RESPONSE_OBJECT_TOO_LARGE = 0xA809,
		MTP_RESPONSE_OBJECT_PROP_NOT_SUPPORTED = 0xA80A,

		/**
		 *Vendor extensions
		 */
		TORDEVEL_OK = 0x2001,
		/// <summary>
		/// Has the same value as MTP_RESPONSE_GENERAL_ERROR, as the vendor OK above has the same
		/// value as MTP_RESPONSE_OK. The paired names compare equal, and Enum.GetName may return
		/// either name.
		/// </summary>
		TORDEVEL_ERROR = 0x2002,
		/// <summary>
		/// Vendor codes 0xA000 to 0xA006 sit below the 0xA801 block, so they don't collide with it.
		/// </summary>
		TORDEVEL_RESULT_NOT_READY = 0xA000,
		TORDEVEL_INVALID_ACTION_CMD_PARAMS = 0xA001,
		TORDEVEL_NO_ACTION_PENDING = 0xA002,
		TORDEVEL_IMAGING_ERROR = 0xA003,
		TORDEVEL_TRACKER_ERROR = 0xA004,
		TORDEVEL_DSP_TIMEOUT = 0xA005,
		TORDEVEL_INV_CHUNK = 0xA006
	}
}
