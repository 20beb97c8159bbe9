/*
 * Defines an exception that carries an HResult and an MTPResponseCode together. It supports
 * serialization, and its ToString prints both codes in hex with their enum names. A static class
 * holds GUIDs and property keys for the portable-device API from PortableDeviceApiLib.
 */
using System;
using PortableDeviceApiLib;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;

using IStream = System.Runtime.InteropServices.ComTypes.IStream;
using CommonNet.Interop;
using System.Diagnostics;

namespace ChannelsNet.Mtp
{
	/// <summary>
	/// Keeps the interop result and the protocol response code in one exception.
	/// </summary>
	public class MTPChannelException: Exception
	{
		private HResult hresult;

		public HResult HRes { get => hresult; set => hresult = value; }

		private MTPResponseCode responseCode;

		public MTPResponseCode ResponseCode { get => responseCode; set => responseCode = value; }


		/// <summary>
		/// With no message given, the base Exception supplies its default message.
		/// </summary>
		public MTPChannelException(HResult hresult, MTPResponseCode responseCode)
		{
			this.hresult = hresult;
			this.responseCode = responseCode;
		}

		public MTPChannelException(HResult hresult, MTPResponseCode responseCode, string message) : base(message)
		{
			this.hresult = hresult;
			this.responseCode = responseCode;
		}

		public MTPChannelException(HResult hresult, MTPResponseCode responseCode, string message, Exception innerException) : base(message, innerException)
		{
			this.hresult = hresult;
			this.responseCode = responseCode;
		}

		/// <summary>
		/// Reads back the two codes that GetObjectData wrote. "HResult" is taken by the base class,
		/// so the code is kept as "HRes".
		/// </summary>
		protected MTPChannelException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				hresult = (HResult)info.GetValue("HRes", typeof(HResult));
				responseCode = (MTPResponseCode)info.GetValue("ResponseCode", typeof(MTPResponseCode));
			}
		}

		/// <summary>
		/// Stores both codes under "HRes" and "ResponseCode", the keys the protected constructor
		/// reads back. If one side renames a key, deserialization breaks.
		/// </summary>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("HRes", hresult);
			info.AddValue("ResponseCode", responseCode);
		}

		public override string ToString()
		{
			StringBuilder str = new StringBuilder();

			// GetType returns the runtime type, so a subclass prints its own full name.
			str.AppendLine(this.GetType().ToString() + ": " + this.Message);
			// The underlying numbers are printed, since ToString("X") gives uppercase hex without
			// padding there, so 0x2001 prints as "0x2001".
			str.AppendLine("HResult: 0x" + ((int)this.hresult).ToString("X") + " " + Enum.GetName(typeof(HResult), this.hresult));
			str.AppendLine("ResponseCode: 0x" + ((uint)this.responseCode).ToString("X") + " " + Enum.GetName(typeof(MTPResponseCode), this.responseCode));
			// StackTrace is null until the exception is thrown, and appending null adds nothing.
			str.Append(this.StackTrace);

			return str.ToString();
		}
	}

	/// <summary>
	/// Holds a content type GUID, event GUIDs, event parameter property keys and object format
	/// GUIDs.
	/// </summary>
	public static class MTPConstants
	{
		public static readonly Guid WPD_CONTENT_TYPE_UNSPECIFIED = new Guid(
										0x28D8D31E,
										0x249C,
										0x454E,
										0xAA, 0xBC, 0x34, 0x88, 0x31, 0x68, 0xE6, 0x34);

		public static readonly Guid WPD_EVENT_DEVICE_RESET = new Guid(
										0x7755CF53U,
										0xC1ED,
										0x44F3,
										0xB5, 0xA2, 0x45, 0x1E, 0x2C, 0x37, 0x6B, 0x27);

		public static readonly Guid WPD_EVENT_DEVICE_REMOVED = new Guid(
										0xE4CBCA1B,
										0x6918,
										0x48B9,
										0x85, 0xEE, 0x02, 0xBE, 0x7C, 0x85, 0x0A, 0xF9);

		/// <summary>
		/// A property key pairs a format GUID with a pid. This key and the next share the GUID and
		/// differ only in pid, 2 against 3.
		/// </summary>
		public static readonly _tagpropertykey WPD_EVENT_PARAMETER_PNP_DEVICE_ID = new _tagpropertykey
		{
			fmtid = new Guid(0x15AB1953U,
						  0xF817,
						  0x4FEF,
						  0xA9, 0x21, 0x56, 0x76, 0xE8, 0x38, 0xF6, 0xE0),
			pid = 2
		};

		public static readonly _tagpropertykey WPD_EVENT_PARAMETER_EVENT_ID = new _tagpropertykey
		{
			fmtid = new Guid(0x15AB1953U,
						  0xF817,
						  0x4FEF,
						  0xA9, 0x21, 0x56, 0x76, 0xE8, 0x38, 0xF6, 0xE0),
			pid = 3
		};

		/// <summary>
		/// The three format GUIDs differ only in their first field.
		/// </summary>
		public static readonly Guid WPD_OBJECT_FORMAT_UNSPECIFIED = new Guid(
												0x30000000,
												0xAE6C,
												0x4804,
												0x98, 0xBA, 0xC5, 0x7B, 0x46, 0x96, 0x5F, 0xE7);

		public static readonly Guid WPD_OBJECT_FORMAT_TEXT = new Guid(
										0x30040000,
										0xAE6C,
										0x4804,
										0x98, 0xBA, 0xC5, 0x7B, 0x46, 0x96, 0x5F, 0xE7);

		public static readonly Guid WPD_OBJECT_FORMAT_UNSPECIFIED_FIRMWARE = new Guid(
										0xB8020000,
										0xAE6C,
										0x4804,
										0x98, 0xBA, 0xC5, 0x7B, 0x46, 0x96, 0x5F, 0xE7);
	}
}
