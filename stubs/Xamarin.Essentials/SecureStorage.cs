// Replacement of the Xamarin.Essentials package: secure storage kept in a file of its own under
// the app data folder (this machine has no key store to encrypt it with).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Named secrets that survive a restart of the app.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly AppDataStore Store = new AppDataStore("securestorage.json");

        /// <summary>
        /// The value stored under the key, or null when there is none.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(Store.Read(values => (string)values[key]));
        }

        public static Task SetAsync(string key, string value)
        {
            Store.Change(values => values[key] = value);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the value under the key; tells whether there was one.
        /// </summary>
        public static bool Remove(string key)
        {
            var removed = false;
            Store.Change(values => removed = values.Remove(key));
            return removed;
        }
    }
}
