/*
 * Fetches the active account's document list from the remote server in the background and compares
 * it with the list held in the cache. Documents not yet cached are added to the cached group and
 * saved. If any were new, the item resource of the server held by the app shell is reloaded. Fetch
 * is the entry point: it logs in, skips fetching for SAML users, and otherwise runs the
 * fetch-and-cache chain. That chain stores the request and the cache server in fields, which the
 * later load and save steps read, so those steps must run after it.
 */
using VelreBex.Cache.Server;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.Server.User;

using ValsaNix.Extensions;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using static ValsaNix.Views.Account.SecuritySetting;

using Splat;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using VelreBex.Resource;

namespace ValsaNix.BackgroundFetch
{
    public class BackgroundFetch: IEnableLogger
    {
        /// <summary>
        /// Built fresh on each fetch by CreateRequest, then used in turn by the cache load, the
        /// server fetch and every save.
        /// </summary>
        private RetrieveList request;
        private ICacheServer cacheServer;
        /// <summary>
        /// Taken from the app shell's view model during a reload. It stays null on platforms other
        /// than iOS and Android, or if the lookup throws, and then no reload is done.
        /// </summary>
        private IRemoteServer oldRemoteServer;
        private IRemoteServer remoteServer;
        private ICacheServer cacheServerObject;

        public IRemoteServer RemoteServer { get
            {
                // Created lazily with a null user and no cache server on first access, so the Logout
                // null check is always true. The job saves to the cache itself: the server's answer
                // holds the documents only, under the cache key of the whole list.
                if (remoteServer == null)
                {
                    remoteServer = new RemoteServer(null, (ICacheServer)null);
                }
                return remoteServer;
            }
            set =>
                remoteServer = value;
        }

        /// <summary>
        /// Resolved from the Splat locator on first access and kept; if the locator gives null, the
        /// lookup is repeated on the next access.
        /// </summary>
        public ICacheServer CacheServer { get
            {
                if (cacheServerObject == null)
                {
                  cacheServerObject = Locator.Current.GetService<ICacheServer>();
                }
                return cacheServerObject;
            } }

        /// <summary>
        /// Returns an empty list when the user is SAML or when any step throws, since the exception
        /// is only logged as a warning.
        /// </summary>
        public async Task<IEnumerable<Base>> Fetch()
        {
            this.Log().Info("Start fetching in background");
            IEnumerable<Base> newDocs = new List<Base>();
            try
            {
                await LoginAndGetTheServerObject();
                // Checked again after login because Login never calls RemoteServer.Login for SAML
                // users, so there would be no session to fetch with.
                if (RemoteServer.User is ISamlUser)
                {
                    this.Log().Info("The user is SAML user");
                }
                else
                {
                    this.Log().Info("Create the new remote server");
                    newDocs = await FetchItems();
                }
            }
            catch (System.Exception ex)
            {
                this.Log().Warn(ex.Message);
            }
            this.Log().Info("End fetching in background");
            return newDocs;
        }

        /// <summary>
        /// A failed logout is only logged and never rethrown to the caller.
        /// </summary>
        public void Logout()
        {
            if(RemoteServer != null) 
            {
                this.Log().Info("Call Log out on Remote Server");
                try
                {
                    // Close the current session.
                    RemoteServer.Logout();
                }
                catch (System.Exception ex)
                {
                    this.Log().Warn(ex.Message);
                }
            }
        }

        private async Task<IEnumerable<Base>> FetchItems()
        {
            var newDocs = await FetchDocumentsAndCacheThem();
            await TryReloadResources(newDocs);
            return newDocs;
        }

        /// <summary>
        /// Any is cheap here because the documents are already a materialized list. A reload
        /// failure is logged and swallowed, so the new documents are still returned.
        /// </summary>
        private async Task TryReloadResources(IEnumerable<Base> newDocs)
        {
            try
            {
                if (newDocs.Any())
                {
                    await ReloadResources();
                }
            }
            catch (System.Exception ex)
            {
                this.Log().Info("Reload Resources exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Prefers a CacheServer instance among the item resource's servers and passes it to
        /// Reload; without one, Reload is called with the flag alone.
        /// </summary>
        private async Task ReloadResources()
        {
            FindTheOldServerObject();

            if (oldRemoteServer != null)
            {
                var ics = oldRemoteServer.ItemResource.Servers.FirstOrDefault(c => c is VelreBex.Cache.Server.CacheServer);
                if (ics != null)
                {
                    await oldRemoteServer.ItemResource.Reload(true, ics);
                }
                else
                {
                    await oldRemoteServer.ItemResource.Reload(true);
                }
            }
        }
        private async Task LoginAndGetTheServerObject()
        {
            var account = await GetTheCurrentAccount();
            await LoginAndGetTheServerObject(account);
        }

        private async Task<IEnumerable<Base>> FetchDocumentsAndCacheThem()
        {
            // Waits for the login started in Login, which is not awaited there, before the user's
            // root id is read into the request.
            await RemoteServer.AwaitLogin();
            request = CreateRequest();
            cacheServer = CreateCacheObject();
            var cacheDocs = await GetTheDocsFromTheCache();
            var serverDocs = await FetchTheDocsFromTheServer();
            // Reads the cache before the server fetch so the comparison is against the state from
            // the previous run; the new documents are listed before the saves add them to the
            // cached group.
            var result = ExtractNewDocs(cacheDocs, serverDocs).ToList();
            // Each new document triggers a save of the whole cached group, so n new documents mean
            // n writes of that group.
            await CacheTheNewDocs(cacheDocs, result);

            return result;
        }

        /// <summary>
        /// Only ItemBase items are saved; other items in the list are skipped without a log entry.
        /// </summary>
        private async  Task CacheTheNewDocs(Group cacheDocs, IEnumerable<Base> items)
        {
            var itemList = items.ToList();
            for (int i = 0; i < itemList.Count; i++)
            {
                var item = itemList[i];
                if (item is ItemBase itemBase)
                {

                    await SaveDocumentInCache(cacheDocs, itemBase);
                    this.Log().Info("Cache the {0}", itemBase.Name);
                }
            }
        }

        /// <summary>
        /// Only Document items are compared, and only by ItemId. Example: server has A, B, C and
        /// the cache has A, so B and C are returned. The result is lazy, and Count enumerates it
        /// once for the log.
        /// </summary>
        private IEnumerable<Base> ExtractNewDocs(Group cacheDocs, Group serverDocs)
        {
            var result = serverDocs.AllElements.Where(c => c.ItemType == ItemType.Document)
                .Where(c => !cacheDocs.AllElements.Where(d => d.ItemType == ItemType.Document).Any(f => f.ItemId == c.ItemId));
            this.Log().Info("Total new docs: {0}", result.Count());
            return result;
        }

        private async Task<Group> FetchTheDocsFromTheServer()
        {

            var docs = await RemoteServer.FetchRequest(request);
            this.Log().Info("Fetch is complete.");
            this.Log().Info("Total docs: {0}", docs.AllElements.Count());
            return docs;
        }

        /// <summary>
        /// If the request is not an ICacheRequest of Group, an empty group is returned, and every
        /// server document then counts as new.
        /// </summary>
        private async Task<Group> GetTheDocsFromTheCache()
        {
            var groupCache = new Group();
            var cacheRequest = request as ICacheRequest<Group>;
            if (cacheRequest != null)
            {
                groupCache = await cacheServer.CacheHandler.Load<Group>(cacheRequest.CacheKey).ConfigureAwait(false);
                this.Log().Info("Get the docs from the cache");
            }
            return groupCache;
        }

        /// <summary>
        /// Copies the logged-in user onto the shared cache server before the cache is read or
        /// written.
        /// </summary>
        private ICacheServer CreateCacheObject()
        {
            CacheServer.User = RemoteServer.User;
            return CacheServer;
        }

        /// <summary>
        /// Root is null when there is no user; only the "documents" type is requested.
        /// </summary>
        private RetrieveList CreateRequest()
        {
            var request = new RetrieveList
            {
                Root = RemoteServer.User?.RootId,
                Types = new[] { "documents" }
            };
            return request;
        }

        private async Task LoginAndGetTheServerObject(Account account)
        {
            await Login(account);
            this.Log().Info("Request login");
        }

        /// <summary>
        /// The root id from the account settings may be null, either when no setting exists or when
        /// its RootId is null. CheckAuthorization is handed to CreateUser as a callback rather than
        /// called here.
        /// </summary>
        private async Task Login(Account account)
        {
            var accountSetting = Locator.Current.GetService<IAccountSettingManager>().GetAccountSetting(account.Identifier);
            
            var user = await account.CreateUser(accountSetting?.RootId, () => CheckAuthorization(account));
            user.InvalidateLastSessionOnLogin = false;
            RemoteServer.User = user;
            if (user is ISamlUser)
            {
                this.Log().Info("Saml User");
            }
            else
            {
                RemoteServer.Login();
            }
        }

        /// <summary>
        /// Returns true only for Password security with a non-empty password. For example, Password
        /// with an empty password gives false, and any other security type also gives false.
        /// </summary>
        private async Task<bool> CheckAuthorization(Account account)
        {
            switch (account.Security)
            {
                case SettingType.Password:
                    if (string.IsNullOrEmpty(account.Password))
                    {
                        return false;
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Casts the current shell to the platform's shell type. A failed cast or a null shell
        /// throws, which is only logged, and the field keeps its previous value.
        /// </summary>
        private void FindTheOldServerObject()
        {
            try
            {
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    var appshell = (Shell.AppShell)Xamarin.Forms.Shell.Current;
                    this.oldRemoteServer = appshell.ViewModel.Server;
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    var appshell = (Shell.DroidAppShell)Xamarin.Forms.Shell.Current;
                    this.oldRemoteServer = appshell.ViewModel.Server;
                }
            }
            catch (System.Exception ex)
            {
                this.Log().Info("FindTheOldSerevrObject exception: {0}", ex.Message);
            }

        }

        private async Task<Account> GetTheCurrentAccount()
        {
            var accountManager = Locator.Current.GetService<IAccountManager>();
            return await accountManager.GetActiveAccount();
        }

        /// <summary>
        /// The parent is searched among all elements of the root group by ParentGroupId. Example:
        /// if the parent holds [X, Y] and the document has Y's id, index 1 is replaced, giving [X,
        /// Y'] in the same position. With no parent found, the document is not added, but the root
        /// is saved anyway.
        /// </summary>
        private async Task SaveDocumentInCache(Group root, ItemBase doc)
        {
            // Find the parent item and add to the cache
            var parent = root.AllElements.FirstOrDefault(i => i.ItemId == doc.ParentGroupId) as Group;
            if (parent != null)
            {
                var index = parent.Elements.FindIndex(i => i.ItemId == doc.ItemId);
                if (index < 0)
                {
                    // Add the element
                    parent.Elements.Add(doc);
                }
                else
                {
                    parent.Elements.RemoveAt(index);
                    parent.Elements.Insert(index, doc);
                }
            }

            // Save the group into the cache
            await cacheServer.SaveResponse(request as ICacheRequest<Group>, root);
        }
    }
}
