using System;
using System.Runtime.Serialization;

namespace VelreBex.Model.Item
{
    /// <summary>
    ///     Represents errors that occur during execution of an item interpretation.
    /// </summary>
    [Serializable]
    public sealed class UnsupportedTypeException : System.Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="UnsupportedTypeException" /> class with a specified error
        ///     <paramref name="type" />.
        /// </summary>
        /// <param name="type">The type of the errored item.</param>
        public UnsupportedTypeException(string type)
        {
            // Message is built from Type on every read, not passed to the base constructor. A null
            // Type yields empty quotes in the text.
            Type = type;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="UnsupportedTypeException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        private UnsupportedTypeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        ///     Gets the type of the errored item.
        /// </summary>
        public string Type { get; }

        /// <inheritdoc />
        public override string Message => $"The item type \"{Type}\" is not supported.";
    }
}
