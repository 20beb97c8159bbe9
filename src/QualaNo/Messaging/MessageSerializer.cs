/*
 * Converts values to Message objects and back by asking the resolver for the formatter of the type
 * on each call and handing the work to it.
 */
namespace QualaNo.Messaging
{
    public sealed class MessageSerializer
    {
        private readonly IMessageFormatterResolver resolver;
        
        public MessageSerializer( IMessageFormatterResolver resolver )
        {
            this.resolver = resolver;
        }

        /// <summary>
        /// The in modifier passes data by read-only reference, which avoids copying large structs.
        /// </summary>
        public Message Serialize<T>( in T data )
        {
            return resolver
                .GetFormatterWithVerify<T>()
                .Serialize( data );
        }

        public T Deserialize<T>( Message message )
        {
            return resolver
                .GetFormatterWithVerify<T>()
                .Deserialize( message );
        }

        /// <summary>
        /// Shared instance built on the resolver's static Instance.
        /// </summary>
        public static readonly MessageSerializer Default = new MessageSerializer( Resolvers.MessageAttributeFormatterResolver.Instance );
    }
}
