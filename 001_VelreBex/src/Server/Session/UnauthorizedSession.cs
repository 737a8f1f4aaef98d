namespace VelreBex.Server.Session
{
    /// <summary>
    /// No Account specified, a non functional default token
    /// </summary>
    public class UnauthorizedSession : ISession
    {
        /// <summary>
        /// Placeholder when no account exists; CheckConnection treats it as not online and only
        /// probes reachability.
        /// </summary>
        public UnauthorizedSession()
        { }
    }
}
