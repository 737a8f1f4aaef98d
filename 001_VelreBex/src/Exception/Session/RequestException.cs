using System;
using System.Runtime.Serialization;

namespace VelreBex.Exception.Session
{
    /// <summary>
    ///     Represents errors that occur during the handling of HTTP requests.
    /// </summary>
    [Serializable]
    public sealed class RequestException : ZalvonixException
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RequestException" /> class with a specified error <paramref name="reason" />.
        /// </summary>
        /// <param name="reason">The reason of the exception.</param>
        /// <param name="inner">The corresponding exception.</param>
        public RequestException(ErrorReason reason, System.Exception inner) : base(reason.ToString(), inner)
        {
            // The message is the enum member name, so NotOnlineSession gives "NotOnlineSession".
            // The shorter enum constructor passes null as inner and ends up here.
            Reason = reason;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RequestException" /> class with a specified error <paramref name="reason" />.
        /// </summary>
        /// <param name="reason">The error reason of the exception.</param>
        public RequestException(string reason) : base(reason, null)
        {
            // Free text cannot map to a member, so Reason is set to Unknown. It is set explicitly
            // because the enum's zero value is CookieFileNotFound, which would otherwise be the
            // default. A string argument picks this overload over the enum one, so callers that
            // branch on Reason cannot tell these cases apart.
            Reason = ErrorReason.Unknown;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RequestException" /> class with a specified error <paramref name="reason" />.
        /// </summary>
        /// <param name="reason">The reason of the exception.</param>
        public RequestException(ErrorReason reason) : this(reason, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RequestException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        private RequestException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        ///     Gets or sets the error reason of the exception.
        /// </summary>
        public ErrorReason Reason { get; }

        /// <summary>
        ///     The error reason of the <see cref="RequestException" />.
        /// </summary>
        public enum ErrorReason
        {
            /// <summary>
            ///     The cookie file has not been found.
            /// </summary>
            CookieFileNotFound,

            /// <summary>
            ///     The server's response is older than the current one.
            /// </summary>
            ObsoleteResponse,

            /// <summary>
            ///     The server cannot be reached.
            /// </summary>
            UnreachableServer,

            /// <summary>
            ///     The session is invalid.
            /// </summary>
            InvalidSession,

            /// <summary>
            ///     The license of the environment is expired.
            /// </summary>
            LicenseExpired,

            /// <summary>
            ///     The license of the environment is exceeded.
            /// </summary>
            LicenseLimit,

            /// <summary>
            ///     The request data is invalid.
            /// </summary>
            InvalidData,

            /// <summary>
            ///     The resource hasn not been found.
            /// </summary>
            NotFound,

            /// <summary>
            ///     The session is not logged in.
            /// </summary>
            NotOnlineSession,

            /// <summary>
            ///     The request was cancelled.
            /// </summary>
            Cancelled,

            /// <summary>
            ///     The login process failed because the given credentials were invalid.
            /// </summary>
            LoginFailed,

            /// <summary>
            ///     The server is not available.
            /// </summary>
            BackendUnavaiable,

            /// <summary>
            ///     An exception occurred by an http request.
            /// </summary>
            HttpRequestException,

            /// <summary>
            ///     Unknown reason.
            /// </summary>
            Unknown,

        }
    }
}
