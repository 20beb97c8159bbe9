/*
 * Holds a device's identity strings and maps ProductName and ModelNumber to enums by exact,
 * case-sensitive string match. The extension methods map each enum back to the same string, so a
 * known name round-trips. Unknown and any other value map to "- - -", which matches no case and so
 * reads back as Unknown.
 */
using QualaNo.Data.Formatters;
using QualaNo.Messaging;
using System;

namespace QualaNo.Data {
	public enum DeviceProductType {
		Unknown = 0,
		GCQuad = 1,
		GCHawk = 2
	}

	public enum DeviceModelType {
		Unknown = 0,
		TORDEVELBeta = 1,
		TORDEVEL100 = 2,
		GCH100 = 3
	}

	[MessageFormatter(typeof(DeviceInfoFormatter))]
	public class DeviceInfo : IDeviceInfo {
		public string ProductName { get; set; }
		public string SerialNumber{get;set;}
		public string ModelNumber {get; set; }
		public string DateOfManufacture { get; set; }
		public string HWVersion { get; set; }


		/// <summary>
		/// Empty strings rather than null, so the lookups below fall through to Unknown and
		/// DeviceInfoEqualityComparer.GetHashCode has non-null strings to hash.
		/// </summary>
		public DeviceInfo() {
			this.ProductName = string.Empty;
			this.SerialNumber = string.Empty;
			this.ModelNumber = string.Empty;
			this.DateOfManufacture = string.Empty;
			this.HWVersion = string.Empty;
		}

		/// <summary>
		/// "GC-Quad" carries a hyphen but "GCHawk" does not; "GCQuad" or "gc-quad" return Unknown,
		/// as do null and empty, since a null string falls to default.
		/// </summary>
		public DeviceProductType GetDeviceProductType() {
			switch (this.ProductName) {
				case "GC-Quad":
					return DeviceProductType.GCQuad;
				case "GCHawk":
					return DeviceProductType.GCHawk;
				default:
					return DeviceProductType.Unknown;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match on ModelNumber; note "TORDEVEL-Beta" carries a hyphen while the
		/// other models do not.
		/// </summary>
		public DeviceModelType GetDeviceModelType() {
			switch (this.ModelNumber) {
				case "TORDEVEL-Beta":
					return DeviceModelType.TORDEVELBeta;
				case "TORDEVEL100":
					return DeviceModelType.TORDEVEL100;
				case "GCH100":
					return DeviceModelType.GCH100;
				default:
					return DeviceModelType.Unknown;
			}
		}
	}
	
	public static class DeviceTypeExtensions {
		public static string GetProductName(this DeviceProductType productType) {
			switch (productType) {
				case DeviceProductType.GCQuad:
					return "GC-Quad";
				case DeviceProductType.GCHawk:
					return "GCHawk";
				case DeviceProductType.Unknown:
				default:
					// This placeholder matches no case in GetDeviceProductType, so it maps back to
					// Unknown.
					return "- - -";
			}
		}

		public static string GetModelNumber(this DeviceModelType modelType) {
			switch (modelType) {
				case DeviceModelType.TORDEVEL100:
					return "TORDEVEL100";
				case DeviceModelType.TORDEVELBeta:
					return "TORDEVEL-Beta";
				case DeviceModelType.GCH100:
					return "GCH100";
				case DeviceModelType.Unknown:
				default:
					return "- - -";
			}
		}
	}
}
