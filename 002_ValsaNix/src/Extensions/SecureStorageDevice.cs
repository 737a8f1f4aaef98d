/*
 * Implements ISecureStorage by forwarding each call to Xamarin.Essentials SecureStorage.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ValsaNix.Extensions
{
    public class SecureStorageDevice : ISecureStorage
    {
        /// <summary>
        /// Passes on Remove's result, so false means nothing was removed.
        /// </summary>
        public Task<bool> Delete(string key) => Task.FromResult(SecureStorage.Remove(key));

        public async Task<string> Get(string key)
        {
            // A missing key yields null, unlike the Preferences-backed variant's empty string.
            var result = await SecureStorage.GetAsync(key);
            return result;
        }

        public async Task Set(string key, string value)
        {
            await SecureStorage.SetAsync(key, value);
        }
    }
}
