using VelreBex.Server;
using Plugin.DownloadManager.Abstractions;
using System.Threading.Tasks;

namespace VelreBex.Request
{

    /// <summary>
    /// This Request uses the background downloader and is meant for downloading larger files.
    /// </summary>
    /// <typeparam name="TResponse"></typeparam>
    public interface IDownloadRequest<TResponse> : ICacheRequest<TResponse> where TResponse : class, IResponse
    {
        #region Interface

        #region API

        /// <summary>
        /// Backend path the background downloader fetches; downloads are meant for larger files.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// The MimeType is used to pick the right opening application. It should match to what the backend provides.
        /// Use mimetypes like "application/pdf"
        /// </summary>
        string MimeType { get; }

        /// <summary>
        /// Builds the response once the downloader has finished the file; the file record is passed
        /// in as it stands.
        /// </summary>
        Task<TResponse> CreateResponse(IDownloadFile downloadFile);

        #endregion

        #endregion
    }
}
