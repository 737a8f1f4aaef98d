using System.Net;
using System.Net.Http;
using Splat;
using VelreBex.Cache.EncryptionProvider;
using VelreBex.Cache.Handler;
using VelreBex.Cache.Server;
using VelreBex.Resource;
using VelreBex.Server.ConnectionHandler;
using VelreBex.Server.SessionHandler;

namespace VelreBex
{
    /// <summary>
    /// State of the app the library needs, and the registration of the library's services.
    /// </summary>
    public static class VelreBex
    {
        /// <summary>
        /// True while the app runs in the background: no pings, connection events or token storage then.
        /// </summary>
        public static bool IsInBackground { get; set; }

        /// <summary>
        /// Registers in Splat's locator the services the library resolves itself. Call it after the
        /// app registered its file system handlers and before a server is created.
        /// </summary>
        public static void Init()
        {
            var resolver = Locator.CurrentMutable;
            // Each server gets its own session, connection handler and resource pool, so the background job's server
            // leaves the open app's as they are.
            resolver.Register<ISessionHandler>(() =>
            {
                // The client sends the cookies the session handler keeps (login cookies for reports and files).
                var cookies = new CookieContainer();
                return new SessionHandler(new HttpClient(new HttpClientHandler { CookieContainer = cookies })) { CookieContainer = cookies };
            });
            // Each cache sets its own password, so every resolve gets its own provider.
            resolver.Register<IPasswordProtectedEncryptionProvider>(() => new PasswordProtectedEncryptionProvider());
            resolver.RegisterLazySingleton<ICacheHandler>(() => new AkavacheCacheHandler());
            resolver.RegisterLazySingleton<ICacheServer>(() => new CacheServer());
            resolver.Register<IConnectionHandler>(() => new ConnectionHandler { FireEvents = new IFireEvent[] { new IntervalTimer(), new ConnectivityHandler() } });
            resolver.Register<IResourceContainer>(() => new ResourceContainer());
            resolver.RegisterLazySingleton<IBitmapLoader>(() => new PlatformBitmapLoader());
        }
    }
}
