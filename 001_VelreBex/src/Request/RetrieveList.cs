using System;
using System.Linq;
using System.Threading.Tasks;
using Equ;
using VelreBex.Cache.Server;
using VelreBex.Exception.Session;
using VelreBex.Model.Item;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
	/// <summary>
	/// Retrieve all available items (reports, storedViews, documents, adhocreports) visible to the user associated with the session.
	/// </summary>
	public class RetrieveList : MemberwiseEquatable<RetrieveList>, IApiRequest<Group>, ICacheConverterRequest<Group>
	{
		public static string StoredViewsCacheKey => "StoredViewCollection";
		[JsonIgnore]
		public string CacheKey => Method + (string.IsNullOrEmpty(Root) ? string.Empty : "-" + Root);
		[JsonIgnore]
		[MemberwiseEqualityIgnore]
		public string ResourceKey => Method;


		public string Root { get; set; }

		[JsonProperty]
		[MemberwiseEqualityIgnore]
		private string ItemType { get; set; }
		[JsonIgnore]
		public string[] Types { get => ItemType.Trim('{', '}').Split('|'); set => ItemType = "{" + String.Join("|", value) + "}"; }


		public string Method { get; } = "retrieveList";

		[JsonIgnore]
		[MemberwiseEqualityIgnore]
		public Group EmptyResponseFallback { get; } = null;

		#region algorithms

		public async Task<Group> ConvertFromCache(ICacheServer cacheServer)
        {
			// Fetch list of item names and ids.
			var response = await cacheServer.CacheHandler.Load<Group>(CacheKey).ConfigureAwait(false);
			// Stored views are dropped from the cached list and re-added from their separate store
			// to avoid duplicates.
			response.Elements.RemoveAll(i => i is StoredView);
			// Add stored views.
			var storedViewCollection = await cacheServer.CacheHandler.Load<StoredViewCollection>(StoredViewsCacheKey).ConfigureAwait(false);
			response.AddElements(storedViewCollection.StoredViews);
			return response;
        }

		public Task ProcessResponse(Group response, IServer server)
		{
			// A response for a root other than the current user's is rejected as obsolete, e.g.
			// after a user switch.
			if (server is RemoteServer currentServer && !currentServer.User.RootId.Equals(Root))
			{
				throw new RequestException(RequestException.ErrorReason.ObsoleteResponse);
			}

			//Stored views are stored seperately tagged as such, but we want to present them as they were regular report
			//files, so we put them in the same collections.
			if (response.StoredViews != null && server is IRemoteServer)
			{
				try
				{
					response.AddElements(response.StoredViews);
					// Emptied after moving so stored views are not listed twice.
					response.StoredViews.RemoveAll(i => true);
				}
                catch (System.Exception) { }
			}

			if (response.Elements != null)
			{
				//update timestamps
				foreach (var item in response.AllElements.Where(i => !(i is StoredView)))
				{
					try
					{
						// Items whose timestamp cannot change throw TimestampImmutableException
						// and keep their old value.
						item.StoredTimestamp = DateTime.UtcNow;
					}
					catch(Exception.Cache.TimestampImmutableException)
					{
						//leave timestamp as is
					}
				}

				// Root group takes the requested root id, and direct children point at it as their
				// parent.
				response.ItemId = Root;

				foreach (var child in response.Elements)
				{
					child.ParentGroupId = Root;
				}

				//If automatic downloads are enabled, fetch documents and their preview images in the background.
				if (server is IRemoteServer remoteServer && remoteServer.AutoDownloadEnabled)
				{
					foreach (var element in response.AllElements)
					{
						// Internet shortcuts are skipped because they have no file content to
						// download.
						if (element is Document document && document.MimeType != "application/internet-shortcut")
						{
							//Start a download for the file as well, but do not wait. This will allow fetching of the item list in the meantime.
							//We use the resource container so the resource is conveniently updated as well.
							var previewImageRequest = new PreviewImageRequest { Item = document };
							// Not awaited, so list loading continues while downloads run.
							remoteServer.ResourceContainer.GetResource(previewImageRequest);

							var downloadFileRequest = new DocumentDownloadRequest { Document = document };
							remoteServer.ResourceContainer.GetResource(downloadFileRequest);
						}
					}
				}
			}

			return Task.CompletedTask;
		}

		public async Task SaveConvertedToCache(Group response, ICacheServer cacheServer)
        {
            // Extract store views and store them seperately on disk.
            var storedViewCollection = new StoredViewCollection();
            // Null response yields a null list passed on to UpdateStoredViews.
            var storedViews = response?.Elements?.FindAll(i => i is StoredView);
            storedViewCollection.UpdateStoredViews(storedViews);

            // Whole list saved, including stored views, and also kept separately under
            // StoredViewsCacheKey.
            await cacheServer.CacheHandler.Save(response, CacheKey).ConfigureAwait(false);
            await cacheServer.CacheHandler.Save(storedViewCollection, StoredViewsCacheKey);
        }

        #endregion
    }
}
