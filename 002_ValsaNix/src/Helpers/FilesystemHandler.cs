using System.IO;
using VelreBex.Cache.ItemCache;
using VelreBex.Server.User;
using Xamarin.Essentials;

namespace ValsaNix.Helpers
{
    /// <summary>
    /// Places the account store, the per-user caches, the item caches and the downloads in folders of the app's data
    /// folder.
    /// </summary>
    public class FilesystemHandler : IAccountFilesystemHandler, ICacheItemFilesystemHandler
    {
        public string GetAccountDatabasePath(string key)
        {
            return Path.Combine(GetFolder("Accounts"), key + ".db");
        }

        public string GetDatabasePath(IUser user)
        {
            return Path.Combine(GetFolder("Caches"), user.Identifier + ".db");
        }

        public string GetItemCacheDatabasePath(string key)
        {
            return Path.Combine(GetFolder("Items"), key + ".db");
        }

        /// <summary>
        /// The file name may hold sub-folders (for example the user's identifier); they are made here, so the download
        /// can be written at once.
        /// </summary>
        public string GetDownloadPath(string filename)
        {
            var path = Path.Combine(GetFolder("Downloads"), filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        private static string GetFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, name)).FullName;
        }
    }
}
