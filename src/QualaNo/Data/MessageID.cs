/*
 * Message type identifiers as ushort values. The response to Ping, GetDeviceInfo and
 * GetLastShotFile adds 0x1000 to the request ID, while PingHostResponse is PingHost plus 1. Each
 * value passed to a Message must match the pairs above exactly.
 */
namespace QualaNo.Data {
	public static class MessageID {
		public const ushort DeviceAlive			= 0x0020;
		public const ushort HostAlive			= 0x0021;
		public const ushort DeviceAliveReceived		= 0x0022;
		public const ushort MessageNotSupported		= 0x0028;
		public const ushort PingHost			= 0x0030;
		public const ushort PingHostResponse		= 0x0031;
		public const ushort SetAutoShotSaveMode		= 0x0032;
		public const ushort SavedBallShot		= 0x0033;
		public const ushort SavedClubShot		= 0x0034;
		public const ushort Error			= 0x0035;
		public const ushort ErrorAck			= 0x0036;
		public const ushort GetLastShotFile		= 0x010D;
		public const ushort GetLastShotFileResponse	= 0x110D;
		public const ushort Ping			= 0x0200;
		public const ushort PingResponse		= 0x1200;
		public const ushort GetDeviceInfo		= 0x0202;
		public const ushort GetDeviceInfoResp		= 0x1202;
	}
}
