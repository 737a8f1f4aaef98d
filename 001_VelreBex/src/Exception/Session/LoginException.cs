using System;
using System.Runtime.Serialization;

namespace VelreBex.Exception.Session
{
    /// <summary>
    ///     Represents errors that occur during session handling on login.
    /// </summary>
    [Serializable]
    public sealed class LoginException : ZalvonixException, IEquatable<LoginException>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LoginException" /> class with a specified error <paramref name="reason" />.
        /// </summary>
        /// <param name="reason">The reason of the exception.</param>
        /// <param name="inner">The corresponding exception.</param>
        public LoginException(ErrorReason reason, System.Exception inner) : base(reason.ToString(), inner)
        {
            // The base message is the enum member name, so WrongCredentials gives the message
            // "WrongCredentials". The shorter constructor passes a null inner exception into this
            // one.
            Reason = reason;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LoginException" /> class with a specified error <paramref name="reason" />.
        /// </summary>
        /// <param name="reason">The reason of the exception.</param>
        public LoginException(ErrorReason reason) : this(reason, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LoginException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        private LoginException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        ///     Gets or sets the error reason of the exception.
        /// </summary>
        public ErrorReason Reason { get; }

        /// <inheritdoc />
        public bool Equals(LoginException other)
        {
            // Equality looks only at Reason. Message and inner exception are ignored, so two
            // failures with the same reason but different causes compare equal. This overload does
            // not change Equals(object) or GetHashCode.
            if (other is null)
            {
                return false;
            }

            // ReferenceEquals only short-circuits; any two instances with the same Reason are
            // equal anyway.
            return ReferenceEquals(this, other) || Reason == other.Reason;
        }

        /// <summary>
        ///     The error reason of the <see cref="LoginException" />.
        /// </summary>
        public enum ErrorReason
        {
            /// <summary>
            ///     The given password is wrong.
            /// </summary>
            WrongCredentials,

            /// <summary>
            ///     The license of the environment is expired.
            /// </summary>
            LicenseExpired,

            /// <summary>
            ///     The license of the environment is exceeded.
            /// </summary>
            LicenseLimit,

            /// <summary>
            ///     There is a problem with the server.
            /// </summary>
            ServerProblem,

            /// <summary>
            ///     There has not been found the request route.
            /// </summary>
            NotFoud,

            /// <summary>
            ///     There was a timeout on the request to the server.
            /// </summary>
            Timeout
        }
    }
}
