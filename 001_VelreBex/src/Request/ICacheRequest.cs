using VelreBex.Server;
using System;

namespace VelreBex.Request
{
    /// <summary>
    /// Base Request for Resources that support cache writes/reads
    /// Always provide a CacheKey and ResourceKey for Actions that should be cached and for which cached
    /// data can be reused.
    /// </summary>
    /// <typeparam name="TResponse"></typeparam>
    public interface ICacheRequest<in TResponse> : IRequest<TResponse> where TResponse : class, IResponse
    {
        #region Interface

        /// <summary>
        /// CacheKey used store the Response in the Cache
        /// </summary>
        String CacheKey { get; }

        /// <summary>
        /// ResourceKey uniquely identifies the Resource that this request belongs to
        /// </summary>
        String ResourceKey { get; }

        #endregion
    }
}
