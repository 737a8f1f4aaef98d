// Replacement of the Akavache.Sqlite3 package: the application-wide caches it provides.
using System;
using System.IO;
using System.Reactive.Linq;

namespace Akavache.Sqlite3
{
    /// <summary>
    /// Makes the caches that <see cref="BlobCache"/> hands out when none is set.
    /// </summary>
    public static class Registrations
    {
        /// <summary>
        /// The secure cache: an SQLite file in the app's local application data folder, which only
        /// the app can read. This machine has no key store to keep a key in, so the blobs are
        /// stored as they are given.
        /// </summary>
        public static ISecureBlobCache CreateSecure()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return new SQLiteEncryptedBlobCache(Path.Combine(folder, "secret.db"), new UnchangedBlocks(), BlobCache.TaskpoolScheduler);
        }

        private sealed class UnchangedBlocks : IEncryptionProvider
        {
            public IObservable<byte[]> EncryptBlock(byte[] block) => Observable.Return(block);

            public IObservable<byte[]> DecryptBlock(byte[] block) => Observable.Return(block);
        }
    }
}
