using VelreBex.Exception.Session;
using System;
using System.Threading.Tasks;

namespace VelreBex.Server.ConnectionHandler
{
    /// <summary>
    /// Connection state; Inital is both the start value and the state when nothing is known.
    /// </summary>
    public enum Connection
    {

        /// <summary>
        /// no connection or state unkown
        /// </summary>
        Inital,

        /// <summary>
        /// server is online and user is logged in
        /// </summary>
        LoggedIn,

        /// <summary>
        /// Server is online, but user is logged out
        /// </summary>
        Reachable,

        /// <summary>
        /// server is offline
        /// </summary>
        Offline,

        /// <summary>
        /// Set after LoggedOut is reported by the session handler.
        /// </summary>
        LoggedOut,

        /// <summary>
        /// working on local data only, without the server
        /// </summary>
        Local
    }

    public interface IConnectionHandler
    {
        #region Interface

        /// <summary>
        /// Server whose connection this handler watches.
        /// </summary>
        IRemoteServer Server { get; set; }

        #region API

        /// <summary>
        /// Current Connection state
        /// </summary>
        Connection Connection { get; }

        /// <summary>
        /// Stores the LoginException if <see cref="Connection"/> == Offline.
        /// </summary>
        LoginException LoginError { get; }

        /// <summary>
        /// Raised with the new state whenever Connection changes.
        /// </summary>
        event EventHandler<Connection> ConnectionChanged;

        /// <summary>
        /// Starts watching the connection.
        /// </summary>
        void Start();
        /// <summary>
        /// Stops watching; the last state is kept.
        /// </summary>
        void Stop();

        /// <summary>
        /// Send by the SessionHandler
        /// </summary>
        void LoggedOut();

        /// <summary>
        /// Send by the SessionHandler in case the login failed.
        /// This stores the error.
        /// </summary>
        void LoginFailed(LoginException exception);

        /// <summary>
        /// Checks the connection now and returns the state found.
        /// </summary>
        Task<Connection> CheckConnection();

        #endregion

        #endregion
    }
}
