namespace VelreBex.Server.Session
{
    /// <summary>
    /// Marks a session state: online, offline or unauthorized.
    /// </summary>
    public interface ISession
    {
    }
}
