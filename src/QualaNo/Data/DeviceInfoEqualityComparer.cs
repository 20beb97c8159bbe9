/*
 * Treats two IDeviceInfo values as equal when ProductName, SerialNumber and ModelNumber match by
 * ordinal string comparison. Two nulls are equal, and one null is unequal.
 */
using System.Collections.Generic;

namespace QualaNo.Data {
	public class DeviceInfoEqualityComparer : IEqualityComparer<IDeviceInfo> {
		private static readonly DeviceInfoEqualityComparer comparer = new DeviceInfoEqualityComparer();

		public static DeviceInfoEqualityComparer Default {
			get {
				return comparer;
			}
		}

		public bool Equals (IDeviceInfo x, IDeviceInfo y) {
			if (x == null && y == null)
				return true;
			if (x == null || y == null)
				return false;
			//Check whether the devices' properties are equal.
			if (x.ProductName == y.ProductName && x.SerialNumber == y.SerialNumber && x.ModelNumber == y.ModelNumber)
				return true;
			return false;
		}

		public int GetHashCode (IDeviceInfo obj) {
			// The hash uses only SerialNumber and ModelNumber, which are a subset of the compared
			// fields, so equal devices always hash alike. (hashID << 5) + hashID is hashID * 33,
			// with int overflow wrapping. obj and both strings must be non-null.
			int hashID = obj.SerialNumber.GetHashCode();
			//Calculate the hash code for the device.
			return ((hashID << 5) + hashID) ^ obj.ModelNumber.GetHashCode();
		}
	}
}
