/*
 * Converts one data type T into a Message and back again.
 */
namespace QualaNo.Messaging
{
    public interface IMessageFormatter<T>
    {
        Message Serialize( T data );
        T Deserialize( Message message );
    }
}
