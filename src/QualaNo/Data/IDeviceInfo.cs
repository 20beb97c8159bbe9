/*
 * The three identity fields that DeviceInfoEqualityComparer compares; DeviceInfo implements them.
 */
namespace QualaNo.Data {
	public interface IDeviceInfo {
		string ProductName { get; set; }
		string SerialNumber { get; set; }
		string ModelNumber { get; set; }
	}
}
