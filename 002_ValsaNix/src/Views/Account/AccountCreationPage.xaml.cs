/*
 * Hosts the account editing table and colours it with the selected account's theme. The
 * constructor registers which cell view shows each cell model type. `Initialize` must run after
 * `ViewModel` is assigned, because it reads `ViewModel` without a null check. For non-internal
 * accounts, `ApplyThemeForSelectedAccount` loads the theme of `OldAccount` and sets both
 * page-level and app-wide colour resources. `OnDisappearing` then puts the same five app-wide keys
 * back to the theme handler's current theme.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Settings.Cells;
using ValsaNix.Views.Settings.Cells;
using VelreBex.Cache.Theme;
using VelreBex.Helper;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace ValsaNix.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCreationPage : ContentPage, INavigationView<AccountViewModel>
    {
        /// <summary>
        /// Backing field; it stays null until navigation assigns `ViewModel`, and every theme
        /// method dereferences it directly.
        /// </summary>
        private AccountViewModel _viewModel;

        public AccountCreationPage()
        {
            InitializeComponent();

            // Each call pairs a cell view type (first argument) with the cell model type (second
            // argument) that it displays.
            accountTableView.Register<AccountTextField, AccountEntryCellModel>();
            accountTableView.Register<LabelViewCell, AccountLabelCellModel>();
            accountTableView.Register<SecuritySettings, AccountSecurityCellModel>();
            accountTableView.Register<AccountSamlCell, AccountSamlCellModel>();
            accountTableView.Register<Settings.Cells.SwitchCell, SwitchCellModel>();
            accountTableView.Register<DeleteViewCell, AccountDeleteCellModel>();

            // When presented modally on iOS, the page shows as a form sheet rather than full
            // screen.
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FormSheet);
        }

        public AccountViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Assigning an equal view model again returns early, so `PropertyChanged` is not
                // raised.
                if (Equals(_viewModel, value))
                    return;

                _viewModel = value;
                OnPropertyChanged();
            }
        }

        public Task Initialize()
        {
            // Stack navigation drops the cancel toolbar item; every other navigation type keeps
            // it.
            if (ViewModel.NavigationType == NavigationType.Stack)
            {
                ToolbarItems.Remove(cancelButton);
            }

            // The theme task is started but not awaited, so the completed task returned below does
            // not wait for the theme colours.
            ApplyThemeForSelectedAccount();

            return Task.CompletedTask;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // This restores the app-wide colours that `ApplyThemeForSelectedAccount` overwrote for
            // this page.
            SetBackNavigationPageStyle();
        }

        private void SetBackNavigationPageStyle()
        {
            // Internal accounts return here, matching the early return in
            // `ApplyThemeForSelectedAccount`, which also leaves them unthemed.
            if (ViewModel.IsInternal)
                return;

            var themeHandler = Locator.Current.GetService<IThemeHandler>();
            var theme = themeHandler.CurrentTheme;

            Application.Current.Resources["TopBarBackgroundColor"] = theme.TopBarBackgroundColor;
            // The top bar text colour is derived from the top bar background, not stored in the
            // theme.
            Application.Current.Resources["TopBarLegibilTextColor"] = theme.TopBarBackgroundColor.LegibilTextColor();
            Application.Current.Resources["PrimaryColor"] = theme.PrimaryColor;
            Application.Current.Resources["BackgroundHighlightedColor"] = theme.BackgroundColor;
            Application.Current.Resources["BackgroundColorLegibilGreyTextColor"] = theme.BackgroundColorLegibilGreyTextColor;
        }

        /// <summary>
        /// Apply the dynamically theme of if the account is internal or not
        /// </summary>
        private async Task ApplyThemeForSelectedAccount()
        {
            if (ViewModel.IsInternal)
                return;

            // When `OldAccount` is null, `GetTheme` receives a null identifier.
            var themeHandler = Locator.Current.GetService<IThemeHandler>();

            // Set the current theme.
            var theme = await themeHandler.GetTheme(ViewModel.OldAccount?.Identifier);

            // A new dictionary replaces any earlier page resources. The page's `BackgroundColor`
            // gets the highlighted variant of the background, while `BackgroundHighlightedColor`
            // holds the plain theme background.
            Resources = new ResourceDictionary();
            Resources.Add("BackgroundColor", theme.BackgroundColor.BackgroundHighlighted());
            Resources.Add("BackgroundLegibilTextColor", theme.BackgroundColor.LegibilTextColor());
            Resources.Add("PrimaryColor", theme.PrimaryColor);
            Resources.Add("BackgroundHighlightedColor", theme.BackgroundColor);

            // These app-wide keys also affect other pages that use them, until `OnDisappearing`
            // resets them.
            Application.Current.Resources["PrimaryColor"] = theme.PrimaryColor;
            Application.Current.Resources["BackgroundHighlightedColor"] = theme.BackgroundColor;
            Application.Current.Resources["BackgroundColorLegibilGreyTextColor"] = theme.BackgroundColorLegibilGreyTextColor;
            Application.Current.Resources["TopBarBackgroundColor"] = theme.TopBarBackgroundColor;
            Application.Current.Resources["TopBarLegibilTextColor"] = theme.TopBarBackgroundColor.LegibilTextColor();

            // Invoke the update of the cells.
            ViewModel.UpdateCells();
        }
    }
}
