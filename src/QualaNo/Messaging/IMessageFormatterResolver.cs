namespace QualaNo.Messaging
{
    public interface IMessageFormatterResolver
    {
        /// <summary>
        /// Throws when T has no formatter.
        /// </summary>
        IMessageFormatter<T> GetFormatterWithVerify<T>();
    }
}
