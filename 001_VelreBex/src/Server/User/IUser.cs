using System;

namespace VelreBex.Server.User
{
    public interface IUser
    {
        #region Class

        /// <summary>
        /// Raised when RootId changes.
        /// </summary>
        event EventHandler<String> RootIdChanged;
        #endregion
        #region Interface

        /// <summary>
        /// Url of the Admin-Server
        /// </summary>
        Uri Uri { get; set; }

        /// <summary>
        /// Identifies this user entry in the app.
        /// </summary>
        Guid Identifier { get; set; }

        /// <summary>
        /// ID of the Admin-Server (gleich mit dem RootId des Games)
        /// </summary>
        String RootId { get; set; }

        /// <summary>
        /// Key for this user's stored data.
        /// </summary>
        String EncryptionKey { get; }

        /// <summary>
        /// When true, logging in ends the user's previous session.
        /// </summary>
        Boolean InvalidateLastSessionOnLogin { get; set; }

        #endregion
    }
}
