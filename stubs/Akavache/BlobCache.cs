// Replacement of the Akavache package: the shared scheduler and caches.
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;

namespace Akavache
{
    /// <summary>
    /// The scheduler the caches run on and the application-wide secure cache.
    /// </summary>
    public static class BlobCache
    {
        private static ISecureBlobCache secure;

        public static IScheduler TaskpoolScheduler { get; } = TaskPoolScheduler.Default;

        /// <summary>
        /// The application-wide cache for secrets. Unless a cache is set here, it is made on first
        /// use by the registrations of Akavache.Sqlite3 (a file in the app's folder) where that
        /// assembly is present, else it is held in memory.
        /// </summary>
        public static ISecureBlobCache Secure
        {
            get => secure ?? (secure = (ISecureBlobCache)Type.GetType("Akavache.Sqlite3.Registrations, Akavache.Sqlite3")?.GetMethod("CreateSecure")?.Invoke(null, null) ?? new InMemoryBlobCache(TaskpoolScheduler));
            set => secure = value;
        }

        /// <summary>
        /// Releases the application-wide cache; the next use of <see cref="Secure"/> starts a new
        /// one. Writes complete before their observable does, so nothing is pending here.
        /// </summary>
        public static Task Shutdown()
        {
            (secure as IDisposable)?.Dispose();
            secure = null;
            return Task.CompletedTask;
        }
    }
}
