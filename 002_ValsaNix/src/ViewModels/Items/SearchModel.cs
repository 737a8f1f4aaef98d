using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Cache.ItemCache;
using VelreBex.Model.Item;
using VelreBex.Server;
using ValsaNix.Models.Account;
using ValsaNix.Models.Items;
using ValsaNix.Models.Settings;
using ValsaNix.ViewModels.Search.Filter;
using Splat;

namespace ValsaNix.ViewModels.Items
{
    /// <summary>
    /// Model class to search for specific items or filter items
    /// </summary>
    public class SearchModel
    {
        /// <summary>
        /// Base View Model
        /// </summary>
        public IItemsViewModel ViewModel { get; set; }

        public ISearchFilter Filter { get; set; }

        /// <summary>
        /// Default item list
        /// </summary>
        public IEnumerable<Base> Items { get; set; }

        /// <summary>
        /// Filter the item list by a query string
        /// </summary>
        /// <param name="query">Query String</param>
        /// <returns>Filtered list</returns>
        /// <remarks>
        /// In case of an empty filter list, null will be returned
        /// </remarks>
        public async Task<IList<IItemWrapper>> Query(string query)
        {
            // Blank queries and empty item lists yield null rather than an empty list, so callers
            // must handle null.
            if (string.IsNullOrWhiteSpace(query) || Items == null || Items.ToList().Count == 0)
            {
                return null;
            }

            var result = await Filter.Filter(query, Items);
            // Filtered items are wrapped through the view model's reorganizer before being
            // returned.
            var wrapped = ViewModel.Reorganizer.GetList(result, ViewModel.Server);
            return wrapped.ToList();
        }

        /// <summary>
        /// Selects a wrapped item
        /// </summary>
        /// <param name="item">Item including wrapper</param>
        public void Select(IItemWrapper item)
        {
            Locator.Current.GetService<IXamarinFormsDevice>().BeginInvokeOnMainThread(async () =>
            {
                // The short delay lets the search UI settle before the selection changes the view;
                // it runs on the main thread because SelectedItem drives the UI.
                await Task.Delay(500);

                ViewModel.SelectedItem = item;
            });
        }
    }
}
