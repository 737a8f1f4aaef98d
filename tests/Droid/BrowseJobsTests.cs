using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Splat;
using ValsaNix;
using ValsaNix.Models.Account;
using ValsaNix.Navigation;
using ValsaNix.ViewModels;
using ValsaNix.Models.Items;
using ValsaNix.ViewModels.Document;
using ValsaNix.ViewModels.Items;
using ValsaNix.ViewModels.LandingPage;
using ValsaNix.ViewModels.Login;
using ValsaNix.ViewModels.Settings.GroupHierarchy;
using ValsaNix.ViewModels.Startup;
using ValsaNix.Views.LandingPage;
using ValsaNix.Views.Navigation.Items;
using ValsaNix.Views.Report;
using Xamarin.Forms;
using Xunit;
using static ValsaNix.ViewModels.AppShellViewModel;
using SettingType = ValsaNix.Views.Account.SecuritySetting.SettingType;

namespace Tests.Droid
{
    public class BrowseJobsTests
    {
        /// <summary>
        /// The demo signs in from the landing page; the shell's tabs list the server's items: a folder opens and goes back, the layout is shared by the tabs,
        /// pull-to-refresh reloads, the filters narrow the lists, previews arrive and an empty list says so.
        /// </summary>
        [Fact]
        public void TheShellBrowsesTheServersItems()
        {
            using (var phone = new Phone())
            {
                var shell = SignInDemo(phone);
                var reports = (ItemsViewModel)shell.ReportItemsViewModel;
                var adhoc = (ItemsViewModel)shell.AdhocItemsViewModel;
                var documents = (ItemsViewModel)shell.DocumentsItemsViewModel;
                Assert.True(phone.Until(() => Names(adhoc) == "Sales, Profit by Month, Bikes in Europe" && Names(documents) == "Documents"));

                // Pull-to-refresh reloads from the server (the first update after the group page opens the default report,
                // unless it opened over the group page and closed with it).
                phone.Server.Data.Items.Single(item => item.Name == "Cost Centers").Name = "Cost Centres";
                reports.RefreshCommand.Execute(null);
                Assert.True(phone.Until(() => Names(reports) == "Sales, Cost Centres"));
                if (phone.Until(() => phone.Shown is ReportWebViewPage, 2))
                {
                    phone.Activity.OnBackPressed();
                }

                Assert.True(phone.Until(() => phone.Shown is ItemsPage));

                documents.SelectedItem = documents.Items[0];
                Assert.True(phone.Until(() => phone.Shown.BindingContext is ItemsViewModel folder && folder != documents
                    && Names(folder) == "Annual Report, Release Notes, Company Website"));
                phone.Activity.OnBackPressed();
                Assert.True(phone.Until(() => phone.Shown.BindingContext == reports || phone.Shown.BindingContext == documents));

                adhoc.ViewState = ItemsViewState.List;
                Assert.Equal(ItemsViewState.List, reports.ViewState);

                adhoc.SelectedFilter = FilterItemsOptions.Favorites;
                Assert.True(phone.Until(() => Names(reports) == "Sales Overview" && documents.IsEmptyVisible && adhoc.IsEmptyVisible));
                Assert.Equal("No favorites", documents.EmptyTitle);
                adhoc.SelectedFilter = FilterItemsOptions.History;
                Assert.True(phone.Until(() => Names(reports) == "Sales Overview" && Names(adhoc) == string.Empty));

                Assert.True(phone.Until(() => reports.Items[0].ImageSource is StreamImageSource));
            }
        }

        /// <summary>
        /// A misspelt name searched in the documents tab finds the document inside its folder; selecting the result
        /// opens it.
        /// </summary>
        [Fact]
        public void AMisspeltSearchFindsAndOpensTheItem()
        {
            using (var phone = new Phone())
            {
                var documents = (ItemsViewModel)SignInDemo(phone).DocumentsItemsViewModel;
                Assert.True(phone.Until(() => Names(documents) == "Documents"));
                var found = documents.SearchModel.Query("Relase");
                Assert.True(phone.Until(() => found.IsCompleted));
                Assert.Equal("Release Notes", found.Result.Single().Name);
                documents.SearchModel.Select(found.Result.Single());
                Assert.True(phone.Until(() => (phone.Shown.BindingContext as DocumentViewModel)?.Document.Name == "Release Notes"));
            }
        }

        internal static string Names(ItemsViewModel model) => string.Join(", ", model.Items?.Select(item => item.Name) ?? Enumerable.Empty<string>());

        /// <summary>
        /// "Try the demo" on the landing page, and Done on the report group page of the first login.
        /// </summary>
        internal static AppShellViewModel SignInDemo(Phone phone)
        {
            Assert.True(phone.Until(() => phone.Shown is LandingPageView));
            ((LandingPageViewModel)phone.Shown.BindingContext).TryCommand.Execute(null);
            return ChooseGroup(phone);
        }

        /// <summary>
        /// Stores an account for the user and signs in from the login page.
        /// </summary>
        internal static AppShellViewModel SignIn(Phone phone, string user, string password)
        {
            Assert.True(phone.Until(() => phone.Shown is LandingPageView || phone.Shown?.BindingContext is LoginViewModel));
            // No default report: it may open while the group page is coming up and land in its modal stack.
            phone.Server.Data.Items.SelectMany(item => item.Elements ?? new List<Stubs.Server.Item>()).Single(item => item.Name == "Sales Overview").Tags.Remove("default_report");
            var accounts = Locator.Current.GetService<IAccountManager>();
            var account = new Account(user, phone.Server.Url.ToString(), user, password, true, SettingType.Default);
            Wait(phone, accounts.AddAccount(account));
            Wait(phone, accounts.SetActiveAccount(account));
            LoginViewModel.IsInitalAutoLoginAttempt = false;
            Wait(phone, Locator.Current.GetService<INavigationService>().NavigateTo(new LoginViewModel(null)));
            ((LoginViewModel)phone.Shown.BindingContext).LoginCommand.Execute(null);
            return ChooseGroup(phone);
        }

        internal static void Wait(Phone phone, Task task)
        {
            Assert.True(phone.Until(() => task.IsCompleted));
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The report group page the shell shows on a first login, closed with Done; then the shell with the reports
        /// listed.
        /// </summary>
        private static AppShellViewModel ChooseGroup(Phone phone)
        {
            Assert.True(phone.Until(() => Asked() != null));
            var group = Asked();
            Assert.Equal("Mobile Demo - Mobile Reports", group.Title);
            group.Done.Execute(null);
            Assert.True(phone.Until(() => group.Done.CanExecute(null)));

            // Listed, and settled: the reload Done starts by storing the setting has ended.
            Assert.True(phone.Until(() => Listed() && Application.Current.MainPage.Navigation.ModalStack.Count == 0
                && ((AppShellViewModel)Application.Current.MainPage.BindingContext).Server.ItemResource.ContentState.State != VelreBex.Resource.State.Loading));
            return (AppShellViewModel)Application.Current.MainPage.BindingContext;
        }

        private static GroupHierarchyViewModel Asked() =>
            (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() as NavigationPage)?.RootPage.BindingContext as GroupHierarchyViewModel;

        private static bool Listed() => Application.Current.MainPage.BindingContext is AppShellViewModel shell
            && Names((ItemsViewModel)shell.ReportItemsViewModel) != string.Empty;
    }
}
