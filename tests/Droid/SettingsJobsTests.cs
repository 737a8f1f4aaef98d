/*
 * One test drives the settings page, reached from the shell's menu, and checks what it shows: the
 * account and server, the versions and the licence texts. It then changes an item name straight on
 * the server and clears the cache, so the new name can only come from a reload. It picks another
 * report group and the password setting, presses Done, and checks that the reports list is empty
 * and that the stored account now uses a password.
 */
using System.Linq;
using Splat;
using ValsaNix.Models.Account;
using ValsaNix.ViewModels.Items;
using ValsaNix.ViewModels.Settings;
using ValsaNix.ViewModels.Settings.GroupHierarchy;
using ValsaNix.ViewModels.Settings.Licenses;
using Xunit;
using static Tests.Droid.BrowseJobsTests;
using SettingType = ValsaNix.Views.Account.SecuritySetting.SettingType;

namespace Tests.Droid
{
    public class SettingsJobsTests
    {
        /// <summary>
        /// Settings from the shell's menu show the account and the versions and the licence texts; clearing the cache
        /// reloads the items from the server; another report group and the password setting are kept on Done, and the
        /// other group's empty list says so.
        /// </summary>
        [Fact]
        public void SettingsShowAndChangeTheAccountsSettings()
        {
            using (var phone = new Phone())
            {
                var shell = SignIn(phone, "anna", "anna-secret");
                var reports = (ItemsViewModel)shell.ReportItemsViewModel;
                var settingsItem = shell.MenuItems.Single(item => item.Text == "Settings");
                // Waits until the menu command can run before executing it.
                Assert.True(phone.Until(() => settingsItem.Command.CanExecute(null)));
                settingsItem.Command.Execute(null);
                Assert.True(phone.Until(() => phone.Shown.BindingContext is SettingsViewModel));
                var settings = (SettingsViewModel)phone.Shown.BindingContext;
                Assert.Equal(("anna", phone.Server.Url.ToString()), (settings.LogoModel.AccountName, settings.LogoModel.Server));
                Assert.Equal(("1.0.0", "2021.1.6312"), (settings.AppVersionModel.Information, settings.BackendVersionModel.Information));

                settings.LicensesModel.Tapped.Execute(null);
                Assert.True(phone.Until(() => phone.Shown.BindingContext is LicenseViewModel));
                var licences = (LicenseViewModel)phone.Shown.BindingContext;
                Assert.Contains("Xamarin.Forms", licences.PackagesText);
                Assert.Contains("MIT License", licences.LicensesText);
                phone.Activity.OnBackPressed();

                // The name changes only on the server, so the list can show the new name only
                // after clearing the cache makes it load again.
                phone.Server.Data.Items.Single(item => item.Name == "Cost Centers").Name = "Cost Centres";
                settings.ClearCacheModel.Tapped.Execute(null);
                Assert.True(phone.Until(() => Names(reports) == "Sales, Cost Centres"
                    && shell.Server.ItemResource.ContentState.State == VelreBex.Resource.State.Finished));

                settings.GroupHierarchyCellModel.Tapped.Execute(null);
                Assert.True(phone.Until(() => phone.Shown.BindingContext is GroupHierarchyViewModel));
                ((GroupHierarchyViewModel)phone.Shown.BindingContext).GroupModel.SelectedIndex = 1;
                phone.Activity.OnBackPressed();
                Assert.Equal("Finance Reports - Monthly", settings.GroupHierarchyCellModel.Information);
                settings.SecurityModel.PasswordOption.Tapped.Execute(null);
                settings.Done.Execute(null);

                // The chosen group has no reports, so the list shows its empty title; the wait
                // also holds until Done can run again.
                Assert.True(phone.Until(() => reports.IsEmptyVisible && reports.EmptyTitle == "No reports" && settings.Done.CanExecute(null)));
                var account = Locator.Current.GetService<IAccountManager>().GetAccount(settings.Account.Identifier);
                // Waits for the account lookup to finish before its stored security type is read.
                Wait(phone, account);
                Assert.Equal(SettingType.Password, account.Result.Security);
            }
        }
    }
}
