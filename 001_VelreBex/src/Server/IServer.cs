using VelreBex.Request;
using VelreBex.Server.User;
using System.Threading.Tasks;

namespace VelreBex.Server
{
    /// <summary>
    /// Client interface
    /// </summary>
    public interface IServer
    {
        #region API

        /// <summary>
        /// User whose credentials and server Uri the requests use.
        /// </summary>
        IUser User { get; set; }
        /// <summary>
        /// Switches to the given user; awaitable because the switch may do asynchronous work.
        /// </summary>
        Task UpdateUser(IUser user);

        /// <summary>
        /// Use this method to retrieve Responses from the backend. You need to pass a Request with it.
        /// </summary>
        /// <typeparam name="TResponse"></typeparam>
        /// <param name="request"></param>
        /// <param name="reloginOnFailure">If a Request fails, an implict attempt to login is done, before the request
        /// is retried one last time. If this is false, the attempt is skipped.</param>
        /// <returns></returns>
        Task<TResponse> FetchRequest<TResponse>(IRequest<TResponse> request, bool reloginOnFailure = true) where TResponse : class, IResponse;

        #endregion
    }
}
