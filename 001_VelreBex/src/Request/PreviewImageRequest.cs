/*
 * Downloads an item's preview image as a file, decodes the stream into a bitmap through the
 * IBitmapLoader registered with Locator, and caches the result per item id.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using VelreBex.Helper;
using VelreBex.Model.Item;
using VelreBex.Server;
using Newtonsoft.Json;

using Splat;

namespace VelreBex.Request
{
	public class PreviewImageRequest : IFileRequest<PreviewImage>, ICacheRequest<PreviewImage>, IExpiringRequest<PreviewImage>
	{
		public string Path => Item.PreviewImageUrl.SavePathAndQuery();
		public ItemBase Item { get; set; }

        public string CacheKey => "preview-image-" + Item.ItemId;

        /// <summary>
        /// The resource and the cache entry share the key "preview-image-&lt;ItemId&gt;".
        /// </summary>
        public string ResourceKey => CacheKey;

        public Task<bool> IsExpired(PreviewImage response)
        {
			// A missing cached image always counts as expired, so it gets fetched.
			if (response == null) return Task.FromResult(true);
			// For example, if the item was stored after the image was cached, the image is fetched
			// again.
			var isExpired = Item.StoredTimestamp > response.StoredTimestamp;
			return Task.FromResult(isExpired);
        }

        public async Task<PreviewImage> ParseResponse(Stream stream)
        {
			var bitmap = await Locator.Current.GetService<IBitmapLoader>().Load(stream, null, null);
			return new PreviewImage { Image = bitmap };
        }

		public Task ProcessResponse(PreviewImage response, IServer server)
		{
			return Task.CompletedTask;
		}
	}
}
