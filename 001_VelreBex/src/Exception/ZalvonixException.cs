using System;
using System.Runtime.Serialization;

namespace VelreBex.Exception
{
    /// <summary>
    ///     Represents command handling errors.
    /// </summary>
    [Serializable]
    public abstract class ZalvonixException : System.Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ZalvonixException" /> class with a specified error <paramref name="message" /> and a reference to the inner
        ///     exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        protected ZalvonixException(string message, System.Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ZalvonixException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected ZalvonixException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
