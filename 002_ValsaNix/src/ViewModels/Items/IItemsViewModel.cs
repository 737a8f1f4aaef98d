/*
 * Contract for an item list view model. It holds the remote server, filter, reorganizer and
 * history handler that feed the observable Items. It also carries the selected item and filter,
 * refresh and filter commands, offline and write-access flags, and toolbar items.
 */
using VelreBex.Cache.ItemCache;
using VelreBex.Model.Item;
using ValsaNix.Models.Items;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Items.Filter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using static ValsaNix.ViewModels.AppShellViewModel;

namespace ValsaNix.ViewModels.Items
{
    public interface IItemsViewModel : INavigationModel
    {
        /// <summary>
        /// Raised with an ItemsViewState; the ViewState property holds the current one.
        /// </summary>
        event EventHandler<ItemsViewState> ViewStateChanged;

        string Title { get; set; }
        ICommand RefreshCommand { get; set; }
        VelreBex.Server.IRemoteServer Server { get; set; }
        IFilter Filter { get; set; }
        IReorganizeItems Reorganizer { get; set; }
        ICacheItemHandler HistoryHandler { get; set; }
        FilterItemsOptions SelectedFilter { get; set; }
        ItemsViewState ViewState { get; set; }
        ICommand ChangeFilterCommand { get; set; }
        bool HasWriteAccess { get; set; }
        bool IsOffline { get; set; }
        /// <summary>
        /// EmptyImage, EmptyTitle, EmptyText, EmptyButtonTitle and EmptyButtonCommand together
        /// describe the content and action for an empty list.
        /// </summary>
        ImageSource EmptyImage { get; set; }
        string EmptyTitle { get; set; }
        string EmptyText { get; set; }
        string EmptyButtonTitle { get; set; }
        ICommand EmptyButtonCommand { get; set; }
        bool IsRefreshing { get; set; }
        bool IsPageAvailable { get; set; }
        ObservableCollection<IItemWrapper> Items { get; set; }
        IItemWrapper SelectedItem { get; set; }
        ICommand AddAdhocCommand { get; set; }
        IEnumerable<ToolbarItem> MenuItems { get; set; }

        void UpdateItems(Group root, bool isLoading);

        void NavigateToItem(string itemId);
    }
}
