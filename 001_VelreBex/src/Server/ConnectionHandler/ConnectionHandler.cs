/*
 * Tracks the app's connection state and notifies subscribers when it changes. Sources in
 * FireEvents, such as a connectivity watcher or an interval timer, call back into EventFired,
 * which reruns CheckConnection. That check pings the server when an online session exists, and
 * otherwise, or after a host-not-found or HTTP failure, asks the server whether it is reachable.
 * The Connection setter raises ConnectionChanged only on a real change, unless a new login error
 * forces one notification. Start needs FireEvents assigned first, because it starts every source
 * in it.
 */
using VelreBex.Exception.Session;
using VelreBex.Model;
using VelreBex.Request;
using VelreBex.Server.Session;
using Splat;
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace VelreBex.Server.ConnectionHandler
{
    public class ConnectionHandler : IConnectionHandler, IEnableLogger
    {
        public event EventHandler<Connection> ConnectionChanged
        {
            add
            {
                // A new subscriber is called at once with the current Connection, so it need not
                // wait for the next change.
                value(this, Connection);
                InternalConnectionChanged += value;
            }
            remove => InternalConnectionChanged -= value;
        }

        private event EventHandler<Connection> InternalConnectionChanged;

        private IFireEvent[] fireEvents;
        public IFireEvent[] FireEvents
        {
            get => fireEvents;
            set
            {

                // Unhooks the old sources first, so that a replaced array no longer calls
                // EventFired.
                if (fireEvents != null)
                {
                    foreach (IFireEvent f in fireEvents)
                    {
                        f.OnFire -= EventFired;
                    }
                }
                fireEvents = value;
                foreach (IFireEvent f in fireEvents)
                {
                    f.OnFire += EventFired;
                }
            }
        }

        public IRemoteServer Server { get; set; }

        private Connection connection = Connection.Inital;
        private bool triggerForError = false;
        public Connection Connection
        {
            get => connection;
            private set
            {
                // Setting Offline while already Offline still notifies if triggerForError is set.
                // The flag is cleared on any assignment, so it forces at most one extra event.
                bool notify = connection != value || triggerForError;
                triggerForError = false;
                connection = value;
                if (notify)
                {
                    InternalConnectionChanged?.Invoke(this, value);
                }

            }
        }

        public LoginException LoginError { get; private set; }

        public async Task<Connection> CheckConnection()
        {
            // Only an online session is pinged. In the background the ping is skipped, but the
            // state is still set to LoggedIn.
            if (Server.SessionHandler?.Session is IOnlineSession)
            {
                try
                {
                    if (!VelreBex.IsInBackground)
                    {
                        await Server.FetchRequest<EmptyResponse>(new Ping(), reloginOnFailure: false);
                    }
                    Connection = Connection.LoggedIn;
                }
                catch (System.Exception e)
                {
                    // Only a HostNotFound socket error or an HttpRequestException leads to a
                    // reachability check. Any other exception, or any failure in the background,
                    // leaves Connection unchanged.
                    if (!VelreBex.IsInBackground && ((e.InnerException is SocketException se && se.SocketErrorCode == SocketError.HostNotFound) || e is HttpRequestException))
                    {
                        Connection = await CheckReachablility();
                    }
                }
            }
            else if (!VelreBex.IsInBackground)
            {
                Connection = await CheckReachablility();
            }
            return Connection;
        }

        public void Start()
        {
            Connection = Connection.LoggedIn;
            foreach (IFireEvent e in fireEvents)
            {
                e.Start();
            }
        }

        public void Stop()
        {
            foreach (IFireEvent e in fireEvents)
            {
                e.Stop();
            }
        }

        public void LoggedOut()
        {
            Stop();
            // Writes the field directly, bypassing the setter, so no ConnectionChanged event is
            // raised.
            connection = Connection.LoggedOut;
        }

        public void LoginFailed(LoginException exception)
        {
            // The flag is set only when this error differs by Equals from the stored one, so
            // repeating the same error forces no notification.
            triggerForError = triggerForError || !exception.Equals(LoginError);
            LoginError = exception;
            // The returned task is not awaited, so this method returns before the check finishes.
            CheckConnection();
        }

        private async Task<Connection> CheckReachablility()
        {
            bool reachability = await Server.Reachablility();
            // A reachable server means the session was lost (Reachable, so RemoteServer logs in
            // again); an unreachable one means the app goes offline.
            return reachability ? Connection.Reachable : Connection.Offline;
        }

        private void EventFired(object sender, FireEventArgs args)
        {
            // Fire events arriving while the app is in the background are ignored.
            if (!VelreBex.IsInBackground)
            {
                CheckConnection();
            }
        }
    }
}
