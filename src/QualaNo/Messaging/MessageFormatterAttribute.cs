using System;

namespace QualaNo.Messaging
{
    /// <summary>
    /// Names the IMessageFormatter&lt;T&gt; class that serializes the type it is put on.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false )]
    public sealed class MessageFormatterAttribute : Attribute
    {
        public Type FormatterType { get; }

        public MessageFormatterAttribute( Type formatterType )
        {
            FormatterType = formatterType;
        }
    }
}
