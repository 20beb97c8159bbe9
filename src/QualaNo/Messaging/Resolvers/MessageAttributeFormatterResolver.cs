using System;
using System.Reflection;

namespace QualaNo.Messaging.Resolvers
{
    /// <summary>
    /// Finds a type's formatter from its [MessageFormatter] attribute and keeps it for the next
    /// call.
    /// </summary>
    public sealed class MessageAttributeFormatterResolver : IMessageFormatterResolver
    {
        public static readonly MessageAttributeFormatterResolver Instance = new MessageAttributeFormatterResolver();

        private MessageAttributeFormatterResolver()
        {
        }

        public IMessageFormatter<T> GetFormatterWithVerify<T>()
        {
            var formatter = FormatterCache<T>.Formatter;
            if( formatter == null )
            {
                throw new InvalidOperationException( "No message formatter is registered for " + typeof( T ).FullName + "." );
            }
            return formatter;
        }

        /// <summary>
        /// Filled once per T on first use. Some formatters are internal, so they are created
        /// through reflection.
        /// </summary>
        private static class FormatterCache<T>
        {
            public static readonly IMessageFormatter<T> Formatter;

            static FormatterCache()
            {
                var attribute = typeof( T ).GetCustomAttribute<MessageFormatterAttribute>();
                if( attribute == null ) return;
                Formatter = (IMessageFormatter<T>)Activator.CreateInstance( attribute.FormatterType, true );
            }
        }
    }
}
