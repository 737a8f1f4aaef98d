/*
 * Adds a key-based item-cache database path to the filesystem path contract.
 */
using VelreBex.Cache.Filesystem;

namespace VelreBex.Cache.ItemCache
{
    public interface ICacheItemFilesystemHandler : IFilesystemHandler
    {
        string GetItemCacheDatabasePath(string key);
    }
}
