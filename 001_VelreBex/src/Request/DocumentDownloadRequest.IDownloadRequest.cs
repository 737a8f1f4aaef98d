using System.Threading.Tasks;
using VelreBex.Cache.Filesystem;
using VelreBex.Exception.Cache;
using VelreBex.Helper;
using VelreBex.Model.Item;
using Newtonsoft.Json;

namespace VelreBex.Request
{
    public interface IDownloadRequest<T> : IRequest<T>, ICacheRequest<T> where T : IDownloadResponse
    {
        /// <summary>
        /// Mime type of the file to fetch.
        /// </summary>
        string MimeType { get; }
    }

    public interface IDownloadResponse : IResponse
    {
        [JsonIgnore]
        /// <summary>
        ///     The DownloadFile or null when the file was removed.
        ///     Call DownloadResponseExtension.RestoreDownloadFile before accessing this in case the file was removed
        /// </summary>
        Plugin.DownloadManager.Abstractions.IDownloadFile DownloadFile { get; set; }
        string FilePath { get; set; }

        [JsonIgnore]
        string FullPath { get; }
    }

    /// <summary>
    /// Lets a resource move to the next server when a response is outdated.
    /// </summary>
    public interface IExpiringRequest<T> : IRequest<T> where T : IResponse
    {
        /// <summary>
        /// True means the response is outdated and the next server should be asked.
        /// </summary>
        Task<bool> IsExpired(T response);
    }
}
