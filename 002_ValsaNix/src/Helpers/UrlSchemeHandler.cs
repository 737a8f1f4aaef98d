using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using VelreBex.Resx;
using ValsaNix.ViewModels;
using ValsaNix.ViewModels.TabBar;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.Helpers
{
    /// <summary>
    /// Opens the item a link names (its id is the last part of the link, e.g. "scheme://item/&lt;id&gt;") in the tab
    /// that lists it.
    /// </summary>
    public class UrlSchemeHandler : IUrlSchemeHandler
    {
        public async Task Handle(string uri)
        {
            var itemId = Uri.UnescapeDataString(uri.Split('?', '#')[0].TrimEnd('/').Split('/').Last());

            // The main page shows the app shell, directly or as the menu of the split view.
            var mainModel = Application.Current?.MainPage?.BindingContext;
            var shellModel = mainModel as AppShellViewModel ?? (mainModel as SplitViewModel)?.MasterModel;
            var itemsViewModel = shellModel == null
                ? null
                : new[] { shellModel.ReportItemsViewModel, shellModel.AdhocItemsViewModel, shellModel.DocumentsItemsViewModel }
                    .FirstOrDefault(viewModel => viewModel.Items?.Any(item => item.Id == itemId) == true);

            if (itemsViewModel == null)
            {
                await Locator.Current.GetService<IUserDialogs>().AlertAsync(AppResources.UrlSchemeHandler_Failed_To_Open_Error);
                return;
            }

            itemsViewModel.NavigateToItem(itemId);
        }
    }
}
