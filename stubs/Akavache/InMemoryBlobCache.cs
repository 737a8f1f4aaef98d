// Replacement of the Akavache package: a blob cache held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Akavache
{
    /// <summary>
    /// Keeps the blobs in a dictionary for the life of the instance.
    /// </summary>
    public class InMemoryBlobCache : ISecureBlobCache
    {
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        private readonly IScheduler scheduler;

        public InMemoryBlobCache(IScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        /// <summary>
        /// Nothing here expires: this Insert takes a type name where Akavache's takes an absolute
        /// expiration, after which Akavache treats the key as missing.
        /// </summary>
        public IObservable<Unit> Insert(string key, byte[] data, string typeName = null)
        {
            return this.Run(() =>
            {
                this.entries[key] = new Entry { Data = data, TypeName = typeName, CreatedAt = DateTimeOffset.Now };
                return Unit.Default;
            });
        }

        public IObservable<byte[]> Get(string key)
        {
            return this.Run(() =>
            {
                if (!this.entries.TryGetValue(key, out var entry))
                {
                    throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                }

                return entry.Data;
            });
        }

        public IObservable<IEnumerable<byte[]>> GetAllOfType(string typeName)
        {
            return this.Run(() => (IEnumerable<byte[]>)this.entries.Values.Where(entry => entry.TypeName == typeName).Select(entry => entry.Data).ToList());
        }

        public IObservable<DateTimeOffset?> GetCreatedAt(string key)
        {
            return this.Run(() => this.entries.TryGetValue(key, out var entry) ? entry.CreatedAt : (DateTimeOffset?)null);
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return this.Run(() =>
            {
                this.entries.Remove(key);
                return Unit.Default;
            });
        }

        public IObservable<Unit> InvalidateAll()
        {
            return this.Run(() =>
            {
                this.entries.Clear();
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

        private IObservable<T> Run<T>(Func<T> operation)
        {
            return Observable.Start(() =>
            {
                lock (this.entries)
                {
                    return operation();
                }
            }, this.scheduler);
        }

        private class Entry
        {
            public byte[] Data { get; set; }

            public string TypeName { get; set; }

            public DateTimeOffset CreatedAt { get; set; }
        }
    }
}
