using System;
using System.Runtime.Serialization;

namespace VelreBex.Exception.Cache
{
    /// <summary>
    ///     Represents errors that occur if a timestamp is tried to be changed.
    /// </summary>
    [Serializable]
    public sealed class TimestampImmutableException : ZalvonixException
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="TimestampImmutableException" /> class with a specified error <paramref name="inner" />.
        /// </summary>
        /// <param name="inner">The corresponding exception.</param>
        public TimestampImmutableException(System.Exception inner) : base("Timestamp is not mutable", inner)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TimestampImmutableException" /> class without an <see cref="System.Exception" />.
        /// </summary>
        public TimestampImmutableException() : this(null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TimestampImmutableException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        private TimestampImmutableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
