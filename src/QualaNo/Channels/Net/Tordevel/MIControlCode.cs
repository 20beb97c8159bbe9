namespace QualaNo.Channels.Net.Tordevel
{
    /// <summary>
    /// Request IDs sent to the device over TCP.
    /// </summary>
    public enum MIControlCode : ushort
    {
        CTRL_GET_VERSION = 0x0203,
    }
}
