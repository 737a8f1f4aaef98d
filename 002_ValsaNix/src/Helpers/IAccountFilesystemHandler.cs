/*
 * Extends the filesystem handler with a lookup from a key to an account database path.
 */
using VelreBex.Cache.Filesystem;

namespace ValsaNix.Helpers
{
    public interface IAccountFilesystemHandler : IFilesystemHandler
    {
        string GetAccountDatabasePath(string key);
    }
}
