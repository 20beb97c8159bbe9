namespace QualaNo.Messaging
{
    /// <summary>
    /// One protocol message: its ID and the payload bytes that the ID's formatter reads.
    /// </summary>
    public class Message
    {
        public ushort ID { get; }
        public byte[] Payload { get; }

        public Message( ushort id, byte[] payload )
        {
            ID = id;
            Payload = payload;
        }
    }
}
