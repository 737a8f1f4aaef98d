namespace VelreBex.Server.Session
{
    /// <summary>
    /// a token type, that reflect the outdated session state after a loss of internet connection
    /// </summary>
    public class OfflineSession : ISession
    {
        /// <summary>
        /// Carries no data; it only marks that the session is no longer current.
        /// </summary>
        public OfflineSession()
        { }
    }
}
