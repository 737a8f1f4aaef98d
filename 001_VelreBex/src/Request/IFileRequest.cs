using VelreBex.Server;
using System.IO;
using System.Threading.Tasks;

namespace VelreBex.Request
{

    /// <summary>
    /// Special APIRequest for Requests that return a File as result
    /// </summary>
    /// <typeparam name="TResponse"></typeparam>
    public interface IFileRequest<TResponse> : IRequest<TResponse> where TResponse : class, IResponse
    {
        #region Interface

        /// <summary>
        /// Backend path of the file to fetch.
        /// </summary>
        string Path { get; }
        /// <summary>
        /// Turns the raw response stream into the typed response.
        /// </summary>
        Task<TResponse> ParseResponse(Stream stream);

        #endregion
    }
}
