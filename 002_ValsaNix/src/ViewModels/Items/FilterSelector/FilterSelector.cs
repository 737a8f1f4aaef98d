/*
 * Picks the IFilter implementation for a requested FilterType and logs the choice. It passes along
 * the item types and history handler given at construction, plus a device string derived from the
 * Xamarin.Forms idiom. It also reports whether the offline filter can be offered under a parent
 * group.
 */
using VelreBex.Cache.ItemCache;
using VelreBex.Model.Item;
using ValsaNix.Extensions;
using ValsaNix.ViewModels.Items.Filter;
using Splat;
using System.Linq;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Items.FilterSelector
{
    public class FilterSelector : IFilterSelector, IEnableLogger
    {
        private readonly ItemType[] itemTypes;
        private readonly ICacheItemHandler itemHistoryHandler;

        public FilterSelector(ItemType[] itemTypes, ICacheItemHandler itemHistoryHandler)
        {
            this.itemTypes = itemTypes;
            this.itemHistoryHandler = itemHistoryHandler;
        }


        public IFilter GetFilter(FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.ItemType:
                    var currentSetting = Locator.Current.GetService<Models.Settings.IAccountSettingManager>().CurrentAccountSetting;
                    // The tag-based filter replaces the type filter only when neither ad hoc
                    // reports nor documents are among the item types and the current account
                    // setting has FilterByDevice turned on. The setting is read only if both type
                    // checks pass.
                    if (itemTypes.Contains(ItemType.AdhocReport) == false && itemTypes.Contains(ItemType.Document) == false
                        && currentSetting.FilterByDevice == true)
                    { 
                        this.Log().Info("ItemTypeFilterForTags filter is selected");
                        return new ItemTypeFilterForTags(GetDeviceType());
                    }
                    else
                    {
                        this.Log().Info("ItemType filter is selected");
                        return new ItemTypeFilter(itemTypes);
                    }

                case FilterType.ItemTypeWithTag:
                    this.Log().Info("ItemTypeFilterForTags filter is selected");
                    return new ItemTypeFilterForTags(GetDeviceType());

                case FilterType.Favorite:
                    this.Log().Info("Favorite filter is selected");
                    return new FavoriteFilter(itemTypes, GetDeviceType());

                case FilterType.History:
                    this.Log().Info("History filter is selected");
                    return new HistoryFilter(itemHistoryHandler, itemTypes, GetDeviceType());

                case FilterType.Offline:
                    this.Log().Info("Offline filter is selected");
                    return new OfflineFilter();

                // Any other filter type falls back to the plain item-type filter.
                default:
                    this.Log().Info("ItemType filter is selected");
                    return new ItemTypeFilter(itemTypes);
            }
        }

        /// <summary>
        /// Every type except Offline is always available. Offline is available when documents are
        /// among the item types or the parent's subtree holds a document.
        /// </summary>
        public bool IsFilterAvailable(FilterType filterType, Group parentItem)
        {
            return filterType == FilterType.Offline
                ? itemTypes.Contains(ItemType.Document) || IsOfflineFilterAvailable(parentItem)
                : true;
        }

        private bool IsOfflineFilterAvailable(Base item)
        {
            // A missing parent, for example at the root level, makes the offline filter
            // unavailable unless document types are configured.
            if (item == null)
            {
                return false;
            }

            // Checks groups recursively: an item of type Group is searched for any offline report.
            return item.ItemType == ItemType.Document
                   || (item.ItemType == ItemType.Group && ((Group)item).InvokeCondition(IsOfflineFilterAvailable, false).Contains(true));
        }

        #region GetDeviceType

        /// <summary>
        /// The string is passed to the tag, favorite and history filters. Idioms other than phone
        /// and tablet, such as desktop, all map to the same fallback text.
        /// </summary>
        string GetDeviceType()
        {
            string mydevicetype;
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    mydevicetype = "phone";
                    break;
                case TargetIdiom.Tablet:
                    mydevicetype = "tablet";
                    break;
                default:
                    mydevicetype = "Not Supporting device";
                    break;
            }
            return mydevicetype;
        }

        #endregion
    }
}
