using System;
using System.Runtime.Serialization;

namespace VelreBex.Exception.Cache
{
    /// <summary>
    ///     Represents errors that occur during requests from or to cache.
    /// </summary>
    [Serializable]
    public sealed class CacheException : ZalvonixException
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="CacheException" /> class with a specified error <paramref name="reason" />.
        /// </summary>
        /// <param name="reason">The reason of the exception.</param>
        /// <param name="inner">The corresponding exception.</param>
        public CacheException(ErrorReason reason, System.Exception inner) : base(reason.ToString(), inner)
        {
            // The message is the enum member name, so NotCachable gives "NotCachable". Both public
            // constructors run here, so Reason always comes from the argument, and inner may be
            // null. The enum's zero value is WrongPassword.
            Reason = reason;
        }


        /// <summary>
        ///     Initializes a new instance of the <see cref="CacheException" /> class with a specified error <paramref name="reason" />.
        /// </summary>
        /// <param name="reason">The reason of the exception.</param>
        public CacheException(ErrorReason reason) : this(reason, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CacheException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        private CacheException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        ///     Gets or sets the error reason of the exception.
        /// </summary>
        public ErrorReason Reason { get; }

        /// <summary>
        ///     The error reason of the <see cref="CacheException" />.
        /// </summary>
        public enum ErrorReason
        {
            /// <summary>
            ///     The password is wrong.
            /// </summary>
            WrongPassword,

            /// <summary>
            ///     The type or entry isn't cachable.
            /// </summary>
            NotCachable,

            /// <summary>
            ///     The wantedty has not been found.
            /// </summary>
            NotFound
        }
    }
}
