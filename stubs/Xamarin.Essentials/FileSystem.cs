// Replacement of the Xamarin.Essentials package: the app's folders under the app data folder.
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The folders the app may write to.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// The folder for the app's own data.
        /// </summary>
        public static string AppDataDirectory => AppDataStore.Folder;

        /// <summary>
        /// A folder for data that can be made again.
        /// </summary>
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataStore.Folder, "cache")).FullName;
    }
}
