using VelreBex.Cache.EncryptionProvider;
using VelreBex.Cache.Filesystem;
using VelreBex.Cache.Handler;
using VelreBex.Exception.Cache;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.Server.User;
using Splat;
using System;
using System.Threading.Tasks;

namespace VelreBex.Cache.Server
{
    public class CacheServer : ICacheServer, IServer
    {
        /// <summary>
        /// Whether a response missing from the cache throws a <see cref="CacheException"/> with
        /// reason NotFound (true, the default) or is answered with null.
        /// </summary>
        public bool FailOnNotFound { get; set; } = true;

        public CacheServer(ICacheHandler cacheHandler)
        {
            CacheHandler = cacheHandler;
        }

        public CacheServer() : this(Splat.Locator.Current.GetService<ICacheHandler>()) { }

        public ICacheHandler CacheHandler { get; }

        private IUser user;
        public IUser User
        {
            get => user;
            set
            {
                user = value;
                // The database path is taken from the new user, so each user gets a separate
                // store; a null user is passed through to the filesystem handler as is.
                CacheHandler.Path = Splat.Locator.Current.GetService<IFilesystemHandler>().GetDatabasePath(User);
                // With no user or no key, the password becomes an empty string instead of null.
                CacheHandler.Password = User?.EncryptionKey ?? String.Empty;
            }
        }

        async Task ICacheServer.SaveResponse<TResponse>(ICacheRequest<TResponse> request, TResponse response)
        {
            if(request is ICacheConverterRequest<TResponse> converterRequest)
                await converterRequest.SaveConvertedToCache(response, this);
            else
                await CacheHandler.Save(response, request.CacheKey).ConfigureAwait(false);
        }

        /// <summary>
        /// Answers the request from the cache: a converter request rebuilds its response itself, a
        /// cache request loads the response stored under its key, and the response then runs
        /// through the request's ProcessResponse. Other requests throw NotCachable.
        /// </summary>
        async Task<TResponse> IServer.FetchRequest<TResponse>(IRequest<TResponse> request, bool reloginOnFailure)
        {
            TResponse response;
            try
            {
                switch (request)
                {
                    case ICacheConverterRequest<TResponse> converterRequest:
                        response = await converterRequest.ConvertFromCache(this).ConfigureAwait(false);
                        break;
                    case ICacheRequest<TResponse> cacheRequest:
                        response = await CacheHandler.Load<TResponse>(cacheRequest.CacheKey).ConfigureAwait(false);
                        break;
                    default:
                        throw new CacheException(CacheException.ErrorReason.NotCachable);
                }
            }
            catch (CacheException e) when (e.Reason == CacheException.ErrorReason.NotFound && !FailOnNotFound)
            {
                return null;
            }

            await request.ProcessResponse(response, this).ConfigureAwait(false);
            return response;
        }

        async Task ICacheServer.ClearCache()
        {
            await CacheHandler.ClearCache();
        }

        /// <summary>
        /// The user is set first so that the clear below runs against the new user's store rather
        /// than the previous one.
        /// </summary>
        public async Task UpdateUser(IUser user)
        {            
            User = user;
            await ((ICacheServer)this).ClearCache();
        }
    }
}
