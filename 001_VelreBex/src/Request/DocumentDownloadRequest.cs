/*
 * Describes the download of one document's file, with the path taken from the document's URL and
 * the cache key from its item id. After a response arrives, ProcessResponse reattaches the
 * downloaded file and then refreshes the document's cache entry for the current user. IsExpired
 * compares timestamps to decide whether a cached download is out of date.
 */
using System;
using System.Threading.Tasks;
using VelreBex.Cache.ItemCache;
using VelreBex.Exception.Cache;
using VelreBex.Helper;
using VelreBex.Model.Item;
using VelreBex.Server;
using Plugin.DownloadManager.Abstractions;
using Splat;

namespace VelreBex.Request
{
    public class DocumentDownloadRequest : IDownloadRequest<DownloadResponse>, IExpiringRequest<DownloadResponse>
    {
        private Document document;
        public Document Document
        {
            get => document;
            set
            {
                // Documents of the internet-shortcut mime type are rejected at assignment, before
                // any path or key is derived from them.
                if (value.MimeType == "application/internet-shortcut")
                    throw new NotSupportedException("Documents with a 'application/internet-shortcut' mime type can not be downloaded");
                this.document = value;
            }
        }

        public string Path => Document.Url.SavePathAndQuery();
        public string CacheKey => $"document-{Document.ItemId}";
        public string ResourceKey => CacheKey;
        public string MimeType => Document.MimeType;

        public async Task ProcessResponse(DownloadResponse response, IServer server)
        {
            await response.RestoreDownloadFile();

            var cacheHandler = Locator.Current.GetService<Cache.ItemCache.ICacheItemHandler>();
            cacheHandler.Initialize(server.User.Identifier.ToString());
            await cacheHandler.UpdateAsync<CacheItem>(ItemType.Document, Document.ItemId);
        }

        public Task<bool> IsExpired(DownloadResponse response)
        {
            if (response == null) return Task.FromResult(true);
            // Expired when the document is newer than the stored file. For example, a document
            // stamped 10:00 and a response stored at 09:00 give true, while equal stamps give
            // false.
            return Task.FromResult(Document.StoredTimestamp > response?.StoredTimestamp);
        }

        /// <summary>
        /// Create a downloadResponse out of the downloadFile.
        /// </summary>
        public Task<DownloadResponse> CreateResponse(IDownloadFile downloadFile)
        {
            return Task.FromResult(new DownloadResponse {DownloadFile = downloadFile});
        }
    }
}
