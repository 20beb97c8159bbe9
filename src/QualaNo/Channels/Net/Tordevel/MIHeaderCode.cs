namespace QualaNo.Channels.Net.Tordevel
{
    /// <summary>
    /// Reply IDs the device sends over TCP; each is its request's ID plus 0x1000.
    /// </summary>
    public enum MIHeaderCode : ushort
    {
        MI_GET_VERSION_ACK = 0x1203,
    }
}
