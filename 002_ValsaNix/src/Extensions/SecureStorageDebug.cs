/*
 * Implements ISecureStorage over Xamarin.Essentials Preferences instead of SecureStorage, keeping
 * values as ordinary preferences.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ValsaNix.Extensions
{
    public class SecureStorageDebug : ISecureStorage
    {
        public Task<bool> Delete(string key)
        {
            Preferences.Remove(key);
            // Reports success whether or not the key existed.
            return Task.FromResult(true);
        }

        public Task<string> Get(string key)
        {
            // A missing key yields an empty string.
            return Task.FromResult(Preferences.Get(key, string.Empty));
        }

        public Task Set(string key, string value)
        {
            Preferences.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
