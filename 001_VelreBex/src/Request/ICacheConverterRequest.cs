using System.Threading.Tasks;
using VelreBex.Cache.Server;
using VelreBex.Server;

namespace VelreBex.Request
{

    /// <summary>
    /// An APIRequest that knows how to fetch from and save to cache. This is supposed to store abitrary consolidated
    /// and converted data for generic retrieval.
    /// </summary>
    /// <typeparam name="TResponse"></typeparam>
    public interface ICacheConverterRequest<TResponse> : ICacheRequest<TResponse> where TResponse : class, IResponse
    {
        #region Interface

        /// <summary>
        /// Returns the consolidated response rebuilt from cache, for data that is stored converted
        /// rather than as raw responses.
        /// </summary>
        Task<TResponse> ConvertFromCache(ICacheServer cache);

        /// <summary>
        /// Writes the response in converted form so that ConvertFromCache can rebuild it later.
        /// </summary>
        Task SaveConvertedToCache(TResponse response, ICacheServer cache);

        #endregion
    }
}
