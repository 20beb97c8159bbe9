namespace QualaNo.Data.Gch {
	/// <summary>
	/// The five 32-bit version words a GCHawk reports, in the order they arrive.
	/// </summary>
	public class GchVersionData {
		public uint TivaFirmwareVersion { get; set; }
		public uint TivaBuildNumber { get; set; }
		public uint DspFirmwareVersion { get; set; }
		public uint RadioFirmwareVersion { get; set; }
		public uint FpgaFirmwareVersion { get; set; }
	}
}
