// Replacement of the Akavache package: storing objects as JSON in a blob cache.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Writes objects as UTF-8 JSON blobs marked with the type they were written as, and reads
    /// them back.
    /// </summary>
    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value)
        {
            return blobCache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), typeof(T).FullName);
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Get(key).Select(Deserialize<T>);
        }

        /// <summary>
        /// Every object that was inserted as <typeparamref name="T"/>.
        /// </summary>
        public static IObservable<IEnumerable<T>> GetAllObjects<T>(this IBlobCache blobCache)
        {
            return blobCache.GetAllOfType(typeof(T).FullName).Select(all => all.Select(Deserialize<T>).ToList());
        }

        private static T Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }
    }
}
