using VelreBex.Model;
using VelreBex.Request;
using VelreBex.Request.Report;
using VelreBex.Server.Session;
using VelreBex.Server.User;
using System;
using System.Net;
using System.Threading.Tasks;

namespace VelreBex.Server.SessionHandler
{

    /// <summary>
    /// Backend generations the session handler tells apart.
    /// </summary>
    public enum BackEndVersion
    {
        V1,
        V2
    }

    /// <summary>
    /// The session handler is an intermediatary layer between request and higher Layers like Resources,
    /// that is taking care of all "Client Sessions" and thus high level business logic.
    /// </summary>
    public interface ISessionHandler
    {
        #region Interface

        /// <summary>
        /// Encapsulates the detection of the BackEnd Version
        /// </summary>
        BackEndVersion BackEndVersion { get; }
        /// <summary>
        /// Current session; SessionChanged is raised when it is replaced.
        /// </summary>
        ISession Session { get; }
        /// <summary>
        /// Cookies shared by all requests of the session.
        /// </summary>
        CookieContainer CookieContainer { get; }

        event EventHandler<ISession> SessionChanged;
        /// <summary>
        /// True when the server at the Uri answers.
        /// </summary>
        Task<bool> TestReachability(Uri uri);

        /// <summary>
        /// Checks the login data without keeping a session.
        /// </summary>
        Task<bool> TestCredentials(IUser user);
        /// <summary>
        /// Initial Login to server
        /// </summary>
        Task<ISession> Login(IUser user);

        /// <summary>
        /// Resource independent Logout
        /// </summary>
        Task Logout(IUser user);

        /// <summary>
        /// Resource independent
        /// </summary>
        Task<SamlAuthUrl> RequestSamlAuthUrl(IUser user);

        /// <summary>
        /// Set the session to offline. Before calling this methods, make sure User &amp; Game are right.
        /// </summary>
        void EnterOfflineMode(Uri uri);

        /// <summary>
        /// Fetch this response if everything is valid
        /// </summary>
        /// <returns></returns>
        Task<TResponse> Fetch<TRequest, TResponse>(IUser user, TRequest request)
            where TRequest : IApiRequest<TResponse>
            where TResponse : class, IResponse;

        /// <summary>
        /// Sends the request body built by a report request and parses the JSON reply.
        /// </summary>
        Task<TResponse> FetchReportRequest<TRequest, TResponse>(IUser user, TRequest request)
            where TRequest : IReportRequest<TResponse>
            where TResponse : class, IResponse;

        /// <summary>
        /// Fetches a file response by parsing the response stream.
        /// </summary>
        Task<TResponse> FetchFile<TRequest, TResponse>(IUser user, TRequest request)
            where TRequest : IFileRequest<TResponse>
            where TResponse : class, IResponse;

        /// <summary>
        /// Runs a larger download through the background downloader.
        /// </summary>
        Task<TResponse> DownloadFile<TRequest, TResponse>(IUser user, TRequest request)
            where TRequest : IDownloadRequest<TResponse>
            where TResponse : class, IResponse;
        #endregion

    }
}
