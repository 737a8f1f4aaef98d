using System;
using System.Runtime.Serialization;

namespace VelreBex.Exception.UnifiedView
{
    /// <summary>
    ///     Represents errors that occur during the execution of Palo TCL commands.
    /// </summary>
    [Serializable]
    public sealed class PaloException : ZalvonixException
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PaloException" /> class with the specified parameters.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="code">The corrected error code.</param>
        /// <param name="originalCode">The original error code returned by Palo.</param>
        public PaloException(string message, int code, int originalCode) : base(message, null)
        {
            // The message goes to the base Message and is also kept here. Message is read-only, so
            // a later change to PaloMessage leaves Message unchanged.
            ErrorCode = code;
            // ErrorCode holds the code given by this library, while this keeps the code Palo
            // returned. The two can differ, and callers must pick the one they mean. Inner is
            // always null through this constructor.
            OriginalErrorCode = originalCode;
            PaloMessage = message;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PaloException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        private PaloException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        ///     Gets or sets the corrected error code given by this implementation.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        ///     Gets or sets the original error code returned by Palo.
        /// </summary>
        public int OriginalErrorCode { get; set; }

        /// <summary>
        ///     Gets or sets the error message returned by Palo.
        /// </summary>
        public string PaloMessage { get; set; }
    }
}
