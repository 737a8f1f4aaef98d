using System;

namespace VelreBex.Server.ConnectionHandler
{
    /// <summary>
    /// Raised by an <see cref="IFireEvent"/> when the connection should be checked.
    /// </summary>
    public class FireEventArgs : EventArgs
    {
    }
}
