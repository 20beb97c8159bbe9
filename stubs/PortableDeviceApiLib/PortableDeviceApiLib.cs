// Stand-in for the Windows Portable Devices COM interop assembly (PortableDeviceApiLib).
// No registry serves it and there is no COM here: it holds only the members that MTPChannel and
// MTPServices call, and the device manager knows of no devices. On Windows the real interop
// assembly takes its place.
using System;

namespace PortableDeviceApiLib
{
	public struct _tagpropertykey
	{
		public Guid fmtid;
		public uint pid;
	}

	public interface IPortableDeviceValues
	{
		void GetStringValue(ref _tagpropertykey key, out string pValue);
		void GetGuidValue(ref _tagpropertykey key, out Guid pValue);
	}

	public class PortableDeviceManagerClass
	{
		public void RefreshDeviceList()
		{
		}

		/// <summary>
		/// Reports the devices known here: none.
		/// </summary>
		public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
		{
			pcPnPDeviceIDs = 0;
		}
	}
}
