// Replacement of the Akavache.Sqlite3 package: an encrypted blob cache in an SQLite file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using SQLite;

namespace Akavache.Sqlite3
{
    /// <summary>
    /// Keeps the blobs in one table of an SQLite database file. Each blob passes through the
    /// encryption provider before it is written and after it is read; keys, type names and
    /// creation times are stored as they are.
    /// </summary>
    public class SQLiteEncryptedBlobCache : ISecureBlobCache, IDisposable
    {
        private readonly SQLiteConnection connection;

        private readonly IEncryptionProvider encryptionProvider;

        private readonly IScheduler scheduler;

        public SQLiteEncryptedBlobCache(string databaseFile, IEncryptionProvider encryptionProvider, IScheduler scheduler)
        {
            var directory = Path.GetDirectoryName(databaseFile);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            this.connection = new SQLiteConnection(databaseFile);
            this.connection.CreateTable<CacheEntry>();
            this.encryptionProvider = encryptionProvider;
            this.scheduler = scheduler;
        }

        public IObservable<Unit> Insert(string key, byte[] data, string typeName = null)
        {
            return this.encryptionProvider.EncryptBlock(data).SelectMany(encrypted => this.Run(() =>
            {
                this.connection.InsertOrReplace(new CacheEntry { Key = key, TypeName = typeName, Value = encrypted, CreatedAt = DateTimeOffset.Now.UtcTicks });
                return Unit.Default;
            }));
        }

        public IObservable<byte[]> Get(string key)
        {
            return this.Run(() =>
            {
                var entry = this.connection.Find<CacheEntry>(key);
                if (entry == null)
                {
                    throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                }

                return entry.Value;
            }).SelectMany(this.encryptionProvider.DecryptBlock);
        }

        public IObservable<IEnumerable<byte[]>> GetAllOfType(string typeName)
        {
            return this.Run(() => this.connection.Table<CacheEntry>().Where(entry => entry.TypeName == typeName).ToList())
                .SelectMany(entries => entries.Select(entry => this.encryptionProvider.DecryptBlock(entry.Value)).Concat().ToList())
                .Select(all => (IEnumerable<byte[]>)all);
        }

        public IObservable<DateTimeOffset?> GetCreatedAt(string key)
        {
            return this.Run(() =>
            {
                var entry = this.connection.Find<CacheEntry>(key);
                return entry == null ? (DateTimeOffset?)null : new DateTimeOffset(entry.CreatedAt, TimeSpan.Zero);
            });
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return this.Run(() =>
            {
                this.connection.Delete<CacheEntry>(key);
                return Unit.Default;
            });
        }

        public IObservable<Unit> InvalidateAll()
        {
            return this.Run(() =>
            {
                this.connection.DeleteAll<CacheEntry>();
                return Unit.Default;
            });
        }

        /// <summary>
        /// Writes are stored before their observable completes, so nothing is pending.
        /// </summary>
        public IObservable<Unit> Flush()
        {
            return Observable.Return(Unit.Default);
        }

        public void Dispose()
        {
            lock (this.connection)
            {
                this.connection.Dispose();
            }
        }

        private IObservable<T> Run<T>(Func<T> operation)
        {
            return Observable.Start(() =>
            {
                lock (this.connection)
                {
                    return operation();
                }
            }, this.scheduler);
        }

        /// <summary>
        /// One row of the cache table.
        /// </summary>
        [Table("CacheEntry")]
        public class CacheEntry
        {
            [PrimaryKey]
            public string Key { get; set; }

            public string TypeName { get; set; }

            public byte[] Value { get; set; }

            /// <summary>
            /// UTC ticks of the time the row was written.
            /// </summary>
            public long CreatedAt { get; set; }
        }
    }
}
