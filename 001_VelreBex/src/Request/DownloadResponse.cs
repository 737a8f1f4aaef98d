using System;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Exception.Cache;
using Newtonsoft.Json;
using Plugin.DownloadManager.Abstractions;
using Splat;

namespace VelreBex.Request
{
    public class DownloadResponse : IDownloadResponse
    {
        /// <summary>
        /// Not serialised, so a response read from cache has null here until RestoreDownloadFile
        /// runs.
        /// </summary>
        [JsonIgnore]
        public IDownloadFile DownloadFile
        {
            get; set;
        }

        public string FilePath { get; set; }
        
        [JsonIgnore]
        public string FullPath => FilePath != null ? Locator.Current.GetService<Cache.Filesystem.IFilesystemHandler>().GetDownloadPath(FilePath) : null;
        /// <summary>
        /// Not serialised; the cache handler stamps a response read back with the time its entry
        /// was stored.
        /// </summary>
        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }

    static class DownloadResponseExtension
    {
        /// <summary>
        /// Always call this method before accesing DownloadFile to avoid overwriting this files content.
        /// If DownloadFile is null, set it to a valid IDownloadFile if it exists, otherwise throws a CacheException.
        /// </summary>
        internal static Task RestoreDownloadFile(this IDownloadResponse response)
        {
            // Either a live download handle or the file on disk is enough. A null FullPath makes
            // File.Exists false.
            if (response.DownloadFile != null || System.IO.File.Exists(response.FullPath))
            {
                // file is fine
                return Task.CompletedTask;
            }

            // try to find the download
            var manager = Locator.Current.GetService<IDownloadManager>();
            // Otherwise look for a queued download whose target path equals FilePath.
            var download = manager.Queue.FirstOrDefault(f => manager.PathNameForDownloadedFile(f) == response.FilePath);
            if (download != null)
            {
                response.DownloadFile = download;
                return Task.CompletedTask;
            }

            throw new CacheException(CacheException.ErrorReason.NotFound);
        }
    }
}
