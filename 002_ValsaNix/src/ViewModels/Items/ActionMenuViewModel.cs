/*
 * Builds the per-item actions (favorite toggle, rename, duplicate, delete) and offers them either
 * as context menu items on the item cell or as an action sheet, depending on the user's write and
 * dimension rights. Setting Server subscribes to user-rights changes; each change stores the new
 * rights and rebuilds ItemWrapper.ContextActions. Until that first change arrives, userRights is
 * null and no options are produced. Each action updates the wrapper first, sends a request through
 * Server, and on failure shows an alert, logs the error and restores the previous value. Name
 * prompts go through PromptRename, which keeps asking until the name does not clash with
 * OtherItems, so ItemWrapper and OtherItems must be set before any action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Equ;
using VelreBex.Cache.ItemCache;
using VelreBex.Cache.Server;
using VelreBex.Model;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Resource;
using VelreBex.Resx;
using VelreBex.Server;
using VelreBex.UnifiedView;
using VelreBex.UnifiedView.Request;
using ValsaNix.Extensions;
using ValsaNix.Models.Items;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Items
{
    /// <summary>
    /// Menu View Model
    /// </summary>
    public class ActionMenuViewModel : IEnableLogger
    {
        
        /// <summary>
        /// Gets the Database/System Item
        /// </summary>
        public Base Item => ItemWrapper.BaseItem;
        
        /// <summary>
        /// Gets or Sets the item wrapper
        /// </summary>
        public IItemWrapper ItemWrapper { get; set; }
        
        private IServer server = null;
        /// <summary>
        /// Assigned only by the user-rights change handler; while it is null, GetOptions returns an
        /// empty list.
        /// </summary>
        private UserRights userRights = null;
        
        /// <summary>
        /// Gets or sets the server
        /// </summary>
        public IServer Server
        {
            get => this.server;
            set
            {
                server = value;
                // The cast to IRemoteServer is not null-checked, so a foreground server must
                // implement it. Each assignment attaches another handler to the new server's
                // user-rights resource.
                if (!VelreBex.VelreBex.IsInBackground)
                {
                    (server as IRemoteServer).UserRightsResource.OnChange += (sender, e) =>
                    {
                        // Runs when the rights change; ItemWrapper must already be set, because
                        // the menu is rebuilt at once against the new rights.
                        userRights = e.New.Content;
                        ItemWrapper.ContextActions = this.GetMenuItems();
                    };
                }
            }
        }
        
        /// <summary>
        /// Gets or sets all other Items at the current hierarchy level.
        /// </summary>
        public IEnumerable<Base> OtherItems { get; set; }
        
        /// <summary>
        /// If true the item list will be reloaded after an item has been changed
        /// </summary>
        public bool ShouldReload { get; set; } = false;

        /// <summary>
        /// Option list for context menu of the Item Cell
        /// </summary>
        /// <returns></returns>
        public IList<MenuItem> GetMenuItems()
        {
            // Short titles are used here, so the favorite entry shows a star glyph. Each
            // MenuItem's Clicked handler runs the action of the option it was built from.
            return GetOptions(true).Select(o =>
            {
                var item = new MenuItem {Text = o.Text};
                item.Clicked += (sender, e) => o.Action();
                return item;
            }).ToList();
        }

        /// <summary>
        /// Show Menu Options for items
        /// </summary>
        public void Show()
        {
            // Uses full titles. When there are no options, for example without write rights, no
            // sheet is shown at all.
            var options = GetOptions();
            if (options.Any())
            {
                var config = new ActionSheetConfig
                {
                    Options = options,
                    Cancel = new ActionSheetOption(AppResources.EditAdhoc_BarButtonTitle_Cancel)
                };
                Locator.Current.GetService<IUserDialogs>().ActionSheet(config);
            }
        }

        /// <summary>
        /// Toggles favorite flag of an item and stores on server
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns></returns>
        public async Task ToogleFav(ItemBase item)
        {
            // The flag is flipped before the server call; the catch block flips it back if the
            // request or the cache update throws.
            ItemWrapper.IsFavorite = !ItemWrapper.IsFavorite;
            var request = new SetFavorite {Item = item, Favorite = item.IsFavorite};
            try
            {
                await Server.FetchRequest<ItemBase>(request);
                // Runs only after the server accepted the change; ShouldReload decides whether the
                // cache update also reloads the list.
                await request.UpdateCache(Server, ShouldReload);

            }
            catch (Exception ex)
            {
                await Locator.Current.GetService<IUserDialogs>()
                    .AlertAsync(AppResources.Item_Favourite_Error, AppResources.Item_Favourite_Error_Title);

                ItemWrapper.IsFavorite = !ItemWrapper.IsFavorite;
                this.Log().Warn(ex.Message);
            }

            // Rebuilt after both success and failure, so the star and the title of the menu entry
            // match the flag as it now stands.
            ItemWrapper.ContextActions = GetMenuItems();
        }

        /// <summary>
        /// Prompts for a new name and performs the rename operation
        /// </summary>
        /// <param name="item">Item to rename</param>
        /// <returns></returns>
        public async Task RenameItem(Base item)
        {
            // Kept so the catch block can restore the displayed name if the server rejects the
            // rename.
            var oldName = ItemWrapper.Name;
            string newName;

            try
            {
                // The prompt starts with an empty text. Cancelling throws TaskCanceledException,
                // and the method then returns with nothing changed.
                newName = await PromptRename(item, string.Empty, "Rename " + item.Name);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // The new name is shown before the server call and reverted in the catch block.
            ItemWrapper.Name = newName;
                
            var request = new RenameItem {Item = item, NewName = newName};
            try
            {
                await Server.FetchRequest<Base>(request);
                await request.UpdateCache(Server, ShouldReload);
            }
            catch (Exception ex)
            {
                await Locator.Current.GetService<IUserDialogs>()
                    .AlertAsync(AppResources.Item_Rename_Error, AppResources.Item_Rename_Error_Title);

                this.Log().Warn(ex.Message);
                ItemWrapper.Name = oldName;
            }
        }

        /// <summary>
        /// Prompts for a new name and saves the renamed stored view
        /// </summary>
        /// <param name="item">Item to rename</param>
        public async Task RenameStoredView(Base item)
        {
            var oldName = ItemWrapper.Name;
            string newName;

            try
            {
                newName = await PromptRename(item, string.Empty, "Rename " + item.Name);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            try
            {
                // A blank name is thrown into the same catch block, so the user sees the rename
                // error and the old name comes back.
                if (string.IsNullOrWhiteSpace(newName))
                {
                    throw new Exception("Empty names are not supported.");
                }

                ItemWrapper.Name = newName;
                
                // Renames ItemWrapper.BaseItem, not the parameter. It saves only if that item is a
                // StoredView and Rename returns true; otherwise the wrapper keeps the new name and
                // no request is sent.
                if (ItemWrapper.BaseItem is StoredView storedView && storedView.Rename(ItemWrapper.Name))
                {
                    var request = new SaveStoredViewRequest(storedView, server.User.RootId);
                    await Server.FetchRequest<SaveStoredViewResponse>(request);
                    // Only the cache servers of the item resource are reloaded, and only when
                    // ShouldReload is set.
                    if (ShouldReload)
                    {
                        var resources = (server as IRemoteServer)?.ItemResource;
                        if (resources != null)
                        {
                            await resources.Reload(true, resources.Servers.Where(s => s is ICacheServer).ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Locator.Current.GetService<IUserDialogs>()
                    .AlertAsync(AppResources.Item_Rename_Error, AppResources.Item_Rename_Error_Title);
                
                this.Log().Warn(ex.Message);
                ItemWrapper.Name = oldName;
            }
        }

        /// <summary>
        /// Prompts for a new name and performs the duplicate operation
        /// </summary>
        /// <param name="item">Item to duplicate</param>
        public async Task DuplicateItem(Base item)
        {
            // Fetches a full copy of the item. It uses the remote server's CacheServer when one
            // exists and falls back to Server; the cast to IRemoteServer is not null-checked.
            var request = new RetrieveItem {ItemId = item.ItemId, RootId = Server.User.RootId};
            var copyItemServer = (Server as IRemoteServer).CacheServer ?? Server;
            Base copyedItem;
            try
            {
                // A failed fetch ends the method after the alert, before any prompt or save.
                copyedItem = await copyItemServer.FetchRequest<Base>(request, false);
            }
            catch (Exception ex)
            {
                await Locator.Current.GetService<IUserDialogs>()
                    .AlertAsync(AppResources.Item_Duplicate_Error,
                        AppResources.Item_Duplicate_Error_Title);
                this.Log().Warn(ex.Message);
                return;
            }
            // With the id cleared, DuplicateSuggestion excludes no sibling that has a real id, so
            // the copy cannot keep the source item's name.
            copyedItem.ItemId = string.Empty;

            try
            {
                // The prompt is prefilled with a free name. For a source named "Sales" among
                // siblings "Sales" and "Sales (1)", the suggestion is "Sales (2)".
                copyedItem.Name = await PromptRename(copyedItem, DuplicateSuggestion(copyedItem, copyedItem.Name), "Duplicates Name");
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // Only AdhocReport and StoredView copies are saved; any other type goes straight to
            // the reload below.
            switch (copyedItem)
            {
                case AdhocReport adhoc:
                    // The ad hoc view content is Base64-decoded into a UnifiedView. OverwriteGuid
                    // then gives the copy its own identity, and the view takes the chosen name.
                    var unifiedView = new UnifiedView(VelreBex.Helper.Base64Converter.FromBase64(adhoc.ViewContent));
                    unifiedView.OverwriteGuid();
                    unifiedView.Name = adhoc.Name;
                    var saveItemRequest = new SaveItemRequest(adhoc, Server.User.RootId) {UnifiedView = unifiedView};
                    try
                    {
                        await Server.FetchRequest<SavedItem>(saveItemRequest);
                    }
                    catch (Exception ex)
                    {
                        await Locator.Current.GetService<IUserDialogs>()
                            .AlertAsync(AppResources.Item_Duplicate_Error,
                                AppResources.Item_Duplicate_Error_Title);
                        this.Log().Warn(ex.Message);
                    }
                    break;
                case StoredView storedView:
                    var copiedView = new UnifiedView(storedView.ViewContent);
                    copiedView.OverwriteGuid();
                    copiedView.Name = storedView.Name;
                    // Replaces the fetched copy's content with the re-identified XML and sets its
                    // ItemId to the new Guid, so the save writes a separate stored view.
                    storedView.UpdateContent(copiedView.ToXml());
                    storedView.ItemId = copiedView.Guid;
                    var saveStoredViewRequest = new SaveStoredViewRequest(storedView, Server.User.RootId);
                    try
                    {
                        await Server.FetchRequest<SaveStoredViewResponse>(saveStoredViewRequest);
                    }
                    catch (Exception ex)
                    {
                        await Locator.Current.GetService<IUserDialogs>()
                            .AlertAsync(AppResources.Item_Duplicate_Error,
                                AppResources.Item_Duplicate_Error_Title);
                        this.Log().Warn(ex.Message);
                    }
                    break;
            }

            // The cache reload runs even when the save above failed. A cancelled prompt has
            // already returned before this point.
            var remoteServer = Server as IRemoteServer;
            var resources = remoteServer?.ItemResource;
            if (resources != null)
            {
                await resources.Reload(true, resources.Servers.Where(s => s is ICacheServer).ToArray());
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes an AdhocReport or StoredView and reloads the cache
        /// servers. The reload also runs when the user declines. Failures are only logged; no alert
        /// is shown.
        /// </summary>
        public async Task DeleteItem(Base item)
        {
            try
            {
                switch (item)
                {
                    case AdhocReport adhocReport:
                        var config = new ConfirmConfig
                        {
                            Title = AppResources.ActionMenu_Delete_Conformation_Title,
                            Message = AppResources.ActionMenu_Delete_Conformation_Message,
                            OkText = AppResources.ActionMenu_Delete_Conformation_ok
                        };

                        var result = await Locator.Current.GetService<IUserDialogs>().ConfirmAsync(config);
                        if (result)
                        {
                            var request = new DeleteItem
                            {
                                Item = adhocReport,
                                RootId = Server.User.RootId
                            };
                            await Server.FetchRequest<AdhocReport>(request);
                        }

                        break;
                    case StoredView storedView:
                        ConfirmConfig deleteStoredViewConfig = new ConfirmConfig()
                        {
                            Title = AppResources.ActionMenu_Delete_Conformation_Title,
                            Message = AppResources.ActionMenu_Delete_Conformation_Message,
                            OkText = AppResources.ActionMenu_Delete_Conformation_ok
                        };
                    
                        var deleteStoredViewConfirmed = await Locator.Current.GetService<IUserDialogs>().ConfirmAsync(deleteStoredViewConfig);
                        if (deleteStoredViewConfirmed)
                        {
                            // Stored views are deleted by id, database and cube rather than by
                            // passing the item itself.
                            var request  = new DeleteStoredView(storedView.ItemId, storedView.Database, storedView.Cube, Server.User.RootId);
                            await Server.FetchRequest<DeleteStoredViewResponse>(request);
                        }
                        break;
                }

                var remoteServer = Server as IRemoteServer;
                var resources = remoteServer?.ItemResource;
                if (resources != null)
                {
                    await resources.Reload(true, resources.Servers.Where(s => s is ICacheServer).ToArray());
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn($"Delete operation failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Order of options: favorite for any ItemBase, then, with DimensionRight of at least 2,
        /// rename for non-stored-views, duplicate and delete for ad hoc reports, and duplicate,
        /// stored-view rename and delete for stored views. shortTitle changes only the favorite
        /// title.
        /// </summary>
        private IList<ActionSheetOption> GetOptions(bool shortTitle = false)
        {
            var options = new List<ActionSheetOption>();
            // Missing rights or no Write right gives an empty list; this is what hides both the
            // context menu and the action sheet.
            if (!(userRights?.Write ?? false))
            {
                return options;
            }

            if (Item is ItemBase itemBase)
            {
                var favoriteTitle = shortTitle ? (itemBase.IsFavorite ? "★" : "☆") : itemBase.IsFavorite ? AppResources.ActionMenu_RemoveFav : AppResources.ActionMenu_AddFav;
                var favOption = new ActionSheetOption(favoriteTitle, async () => await ToogleFav(itemBase));
                options.Add(favOption);
            }


            // An ItemBase with Write but a DimensionRight of 1 gets only the favorite option.
            if (userRights?.DimensionRight >= 2)
            {
                if (!(Item is StoredView))
                {
                    var rename = new ActionSheetOption(AppResources.ActionMenu_Rename, async () => await RenameItem(Item));
                    options.Add(rename);
                }

                if (Item is AdhocReport adhoc)
                {
                    var duplicateOption = new ActionSheetOption(AppResources.ActionMenu_Duplicate,
                        async () => await DuplicateItem(adhoc));
                    options.Add(duplicateOption);

                    var deleteOption =
                        new ActionSheetOption(AppResources.ActionMenu_Delete, async () => await DeleteItem(adhoc));
                    options.Add(deleteOption);
                }

                if (Item is StoredView storedView)
                {
                    var duplicateOption = new ActionSheetOption(AppResources.ActionMenu_Duplicate,
                        async () => await DuplicateItem(storedView));
                    options.Add(duplicateOption);

                    var rename = new ActionSheetOption(AppResources.ActionMenu_Rename, async () => await RenameStoredView(Item));
                    options.Add(rename);

                    var deleteOption =
                        new ActionSheetOption(AppResources.ActionMenu_Delete, async () => await DeleteItem(storedView));
                    options.Add(deleteOption);
                }
            }

            return options;
        }

        /// <summary>
        /// A cancelled prompt throws TaskCanceledException so that callers can tell it apart from
        /// an accepted name. An empty input is not rejected here.
        /// </summary>
        private async Task<string> PromptRename(Base item, string suggestion, string title)
        {
            var config = new PromptConfig
            {
                Title = title,
                Text = suggestion,
                Placeholder = AppResources.ActionMenu_Rename_Placeholder,
                OkText = AppResources.ActionMenu_Rename_Save
            };

            var result = await Locator.Current.GetService<IUserDialogs>().PromptAsync(config);
            if (!result.Ok)
            {
                throw new TaskCanceledException();
            }

            // If the entered name clashes, DuplicateAlert warns the user and prompts again with
            // the free name prefilled. This repeats until an accepted name needs no change or the
            // user cancels.
            var dupSuggestion = DuplicateSuggestion(item, result.Value);
            if (dupSuggestion != result.Value)
            {
                return await DuplicateAlert(item, dupSuggestion, title);
            }

            return dupSuggestion;
        }

        private async Task<string> DuplicateAlert(Base item, string suggestedName, string promptTitle)
        {
            var config = new AlertConfig
            {
                Message = AppResources.ActionMenu_Rename_AlertMessage,
                OkText = AppResources.ActionMenu_Rename
            };
            await Locator.Current.GetService<IUserDialogs>().AlertAsync(config);
            return await PromptRename(item, suggestedName, promptTitle);
        }

        private string DuplicateSuggestion(Base item, string newName)
        {
            // The item's own entry is left out by ItemId, so keeping an unchanged name does not
            // count as a clash. OtherItems must not be null.
            ISet<string> set = new HashSet<string>(OtherItems.Where(i => i.ItemId != item?.ItemId).Select(i => i.Name));
            if (set.Contains(newName))
            {
                // Counts up from 1 until a name is free. For "Plan" with siblings "Plan" and "Plan
                // (1)", the loop returns "Plan (2)".
                var duplicationIndex = 1;
                var duplicateName = $"{newName} ({duplicationIndex})";
                while (set.Contains(duplicateName))
                {
                    duplicationIndex++;
                    duplicateName = $"{newName} ({duplicationIndex})";
                }

                return duplicateName;
            }

            return newName;
        }
    }
}
