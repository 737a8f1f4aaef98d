/*
 * A startable, stoppable source that raises OnFire events with FireEventArgs.
 */
using System;

namespace VelreBex.Server.ConnectionHandler
{
    public interface IFireEvent
    {
        event EventHandler<FireEventArgs> OnFire;

        void Start();
        void Stop();
    }
}
