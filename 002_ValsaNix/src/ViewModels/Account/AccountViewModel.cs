/*
 * Builds the account page from reusable cell models: the constructor fills the entry cells from
 * the given account, attaches their rules and hooks the SAML cell so that toggling it rebuilds the
 * sections through UpdateCells. SaveAccount and DeleteAccount read the cell values and go through
 * the account and account setting managers and the navigation service, all resolved from the Splat
 * locator at call time. OldAccount is the shared state: it picks the page title, whether the
 * delete section appears, whether saving adds or replaces, and which account the name check
 * excludes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using VelreBex.Resx;
using ValsaNix.Extensions;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.LandingPage;
using PropertyChanged;
using Splat;
using Xamarin.Forms;
using static ValsaNix.Views.Account.SecuritySetting;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// Creates a new account or edits an existing one. Saving validates the entries, stores the
    /// account (a new one with a fresh account setting) and then runs NavigateSavedCommand with the
    /// saved account; without that command the page is left.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class AccountViewModel : INavigationModel, IEnableLogger
    {
        public AccountViewModel(Models.Account.Account account = null, bool isInternal = false, ICommand navigateSavedCommand = null)
        {
            OldAccount = account;
            IsInternal = isInternal;
            NavigateSavedCommand = navigateSavedCommand;

            NameModel = new AccountEntryCellModel
            {
                AutomationId = "AccountName",
                Title = AppResources.Account_Name,
                Placeholder = AppResources.Account_Required,
                Value = account?.Name
            };
            // OldAccount is read when the rule runs, not when it is added, so after a first save
            // the check excludes the saved account's own identifier and re-saving under the same
            // name still passes.
            NameModel.Validations.Add(new ValidationRule<string>(value => !string.IsNullOrWhiteSpace(value), AppResources.Account_ErrorTitle_NullValidation));
            NameModel.Validations.Add(new ValidationRule<string>(
                value => !Locator.Current.GetService<IAccountManager>().AccountNameTaken(value, OldAccount?.Identifier),
                AppResources.Account_ErrorMessage_ServerNameTaken));

            UrlModel = new AccountEntryCellModel
            {
                AutomationId = "AccountUrl",
                Title = AppResources.Account_URL,
                Placeholder = AppResources.Account_Required,
                Keyboard = Keyboard.Url,
                Value = account?.Url
            };
            UrlModel.Validations.Add(new ValidationRule<string>(value => !string.IsNullOrWhiteSpace(value), AppResources.Account_ErrorTitle_NullValidation));
            UrlModel.Validations.Add(new ValidationRule<string>(IsServerUrl, AppResources.Account_ErrorMessage_InvalidUrlError));

            UserNameModel = new AccountEntryCellModel
            {
                AutomationId = "AccountUserName",
                Title = AppResources.Account_Username,
                Placeholder = AppResources.Account_Required,
                Value = account?.UserName
            };
            UserNameModel.Validations.Add(new ValidationRule<string>(value => !string.IsNullOrWhiteSpace(value), AppResources.Account_ErrorTitle_NullValidation));

            // The password entry has no rules, so it never shows a state icon and its Validate
            // always succeeds; a SAML account's stored key is kept out of the field by leaving the
            // value null.
            PasswordModel = new AccountEntryCellModel
            {
                AutomationId = "AccountPassword",
                Title = AppResources.Account_Password,
                IsPassword = true,
                Value = account?.IsSaml == true ? null : account?.Password
            };

            SamlModel = new AccountSamlCellModel { Title = AppResources.Account_SignIn_CorporateLogin, IsSaml = account?.IsSaml ?? false };
            // Any change the SAML cell raises rebuilds the sections, which is how the user name,
            // password and security cells appear and disappear while the page is open.
            SamlModel.PropertyChanged += (sender, args) => UpdateCells();

            SecurityModel = AccountSecurityCellModel.Create();
            // An account without a stored security setting starts on the no-check choice.
            SecurityModel.Selected = account?.Security ?? SettingType.Default;

            DeleteModel = new AccountDeleteCellModel
            {
                Title = AppResources.Account_Delete,
                Tapped = new AsyncCommand(DeleteAccount)
            };

            SaveAccountCommand = new AsyncCommand(SaveAccount);
            CancelCommand = new AsyncCommand(() => Locator.Current.GetService<INavigationService>().NavigateBackFrom(this));

            // Builds the first set of sections; without this call Sections stays null until the
            // SAML cell changes.
            UpdateCells();
        }

        /// <inheritdoc />
        public NavigationType NavigationType { get; set; } = NavigationType.Modal;

        /// <summary>
        /// Gets or sets the command run with the saved account once saving succeeded.
        /// </summary>
        public ICommand NavigateSavedCommand { get; set; }

        /// <summary>
        /// Gets a value indicating whether the account is edited from inside the app (the settings
        /// of the logged-in account), where it keeps the app's theme and cannot be deleted.
        /// </summary>
        public bool IsInternal { get; }

        /// <summary>
        /// Gets the account being edited; null while a new account is created.
        /// </summary>
        public Models.Account.Account OldAccount { get; private set; }

        public AccountEntryCellModel NameModel { get; }
        public AccountEntryCellModel UrlModel { get; }
        public AccountEntryCellModel UserNameModel { get; }
        public AccountEntryCellModel PasswordModel { get; }
        public AccountSamlCellModel SamlModel { get; }
        public AccountSecurityCellModel SecurityModel { get; }
        public AccountDeleteCellModel DeleteModel { get; }

        public string Title => OldAccount == null ? AppResources.Account_PageTitle_NewAccount : AppResources.Account_PageTitle_EditAccount;
        public string CancelButtonTitle => AppResources.Account_BarButtonTitle_Cancel;
        public string SaveButtonTitle => AppResources.Account_BarButtonTitle_Save;

        public ICommand CancelCommand { get; }
        public ICommand SaveAccountCommand { get; }

        public IList<ITableSectionModel> Sections { get; private set; }

        /// <summary>
        /// Shows the page of this view model.
        /// </summary>
        public Task NavigateTo()
        {
            return Locator.Current.GetService<INavigationService>().NavigateTo(this);
        }

        /// <summary>
        /// Rebuilds the sections from the cell models, keeping what was entered. A corporate login
        /// has no user name, password or security choice; only an existing account that is not
        /// internal can be deleted.
        /// </summary>
        public void UpdateCells()
        {
            // The sections are rebuilt from scratch each time, but the cell models are reused, so
            // values typed before a rebuild survive it.
            var sections = new List<ITableSectionModel>
            {
                new TableSectionModel
                {
                    Title = AppResources.Account_SectionTitle_Server,
                    Cells = new List<ITableCellModel> { NameModel, UrlModel, new AccountLabelCellModel { Text = AppResources.Account_SectionFooter_Server } }
                }
            };

            var authenticationCells = new List<ITableCellModel> { SamlModel };
            if (!SamlModel.IsSaml)
            {
                authenticationCells.Add(UserNameModel);
                authenticationCells.Add(PasswordModel);
            }
            sections.Add(new TableSectionModel { Title = AppResources.Account_SectionTitle_Authentication, Cells = authenticationCells });

            if (!SamlModel.IsSaml)
            {
                sections.Add(new TableSectionModel { Title = AppResources.Account_SectionTitle_Security, Cells = new List<ITableCellModel> { SecurityModel } });
            }

            if (OldAccount != null && !IsInternal)
            {
                sections.Add(new TableSectionModel { Cells = new List<ITableCellModel> { DeleteModel } });
            }

            // Replacing the whole list at once gives the page one property change to react to,
            // rather than edits to a list it already shows.
            Sections = sections;
        }

        private static bool IsServerUrl(string value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Validates every shown entry; with an error the user is told and nothing is stored.
        /// </summary>
        private async Task SaveAccount()
        {
            // A SAML account hides the user name and password cells, so only the name and URL are
            // checked for it.
            var entries = SamlModel.IsSaml
                ? new[] { NameModel, UrlModel }
                : new[] { NameModel, UrlModel, UserNameModel, PasswordModel };
            // ToList makes every entry run Validate instead of stopping at the first failure, so
            // each invalid cell gets its own error state and icon.
            var invalidEntries = entries.Where(entry => !entry.Validate()).ToList();
            if (invalidEntries.Count > 0)
            {
                // Each message is prefixed with its cell title, for example a blank URL yields the
                // URL title, a colon and the null validation message, one line per violated rule.
                var errors = invalidEntries.SelectMany(entry => entry.Errors.Select(error => $"{entry.Title}: {error}"));
                await UserDialogs.Instance.AlertAsync(string.Join(Environment.NewLine, errors), AppResources.Account_ErrorTitle_Validation);
                return;
            }

            // Working on a copy leaves OldAccount untouched if storing fails; a new account gets a
            // fresh Guid, which also keys its account setting.
            var account = OldAccount?.GetCopy() ?? new Models.Account.Account { Identifier = Guid.NewGuid() };
            // Logo and wallpaper come only from the old account; a new account starts with empty
            // strings rather than null.
            account.LogoBase64 = OldAccount?.LogoBase64 ?? string.Empty;
            account.WallpaperBase64 = OldAccount?.WallpaperBase64 ?? string.Empty;
            account.Name = NameModel.Value;
            account.Url = UrlModel.Value;
            account.IsSaml = SamlModel.IsSaml;
            if (account.IsSaml)
            {
                // A single sign-on account has no password; its key encrypts the account's cache.
                account.UserName = null;
                // A key is reused only when the old account was already SAML; an account switching
                // from a password login gets a new key, since its old password is not one.
                account.Password = OldAccount?.IsSaml == true ? OldAccount.Password : Models.Account.Account.CreateEncryptionKey().ToString();
                // SAML accounts show no security section, so any earlier choice is reset to no
                // check.
                account.Security = SettingType.Default;
            }
            else
            {
                account.UserName = UserNameModel.Value;
                account.Password = PasswordModel.Value;
                account.Security = SecurityModel.Selected;
            }

            try
            {
                var accountManager = Locator.Current.GetService<IAccountManager>();
                if (OldAccount == null)
                {
                    // A new account also gets its account setting, created with the same
                    // identifier that DeleteAccount later uses to remove it.
                    Locator.Current.GetService<IAccountSettingManager>().AddAccountSetting(new AccountSetting(account.Identifier));
                    await accountManager.AddAccount(account);
                }
                else
                {
                    // The replacement is looked up by the old identifier.
                    await accountManager.ReplaceAccount(OldAccount.Identifier, account);
                }
            }
            catch (Exception exception)
            {
                // Any failure is logged and shown to the user, and the method returns with
                // OldAccount unchanged, so saving again retries the same add or replace.
                this.Log().Warn("Exception: " + exception);
                await UserDialogs.Instance.AlertAsync(exception.Message, AppResources.Account_ErrorTitle_Validation);
                return;
            }

            // From here on the page edits the saved account: a second save replaces instead of
            // adding again, the title reads as editing, and the name rule excludes this account.
            OldAccount = account;
            if (NavigateSavedCommand != null)
            {
                // The saved account is passed as the command parameter, and the page is not left
                // here; navigation is up to the command.
                NavigateSavedCommand.Execute(account);
            }
            else
            {
                await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
            }
        }

        /// <summary>
        /// Deletes the edited account and its setting once the user confirms, then leaves the page,
        /// for the landing page when no account is left.
        /// </summary>
        private async Task DeleteAccount()
        {
            // OldAccount is not null here because the delete cell is only shown for an existing
            // account.
            var confirmed = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                Title = AppResources.Account_Delete_Title + " " + OldAccount.Name + "?",
                Message = AppResources.Account_Delete_Message,
                OkText = AppResources.Account_Delete_Delete,
                CancelText = AppResources.Account_Delete_Cancel
            });
            if (!confirmed)
            {
                return;
            }

            var accountManager = Locator.Current.GetService<IAccountManager>();
            // The account is removed before its setting, both by the same identifier.
            await accountManager.DeleteAccount(OldAccount.Identifier);
            Locator.Current.GetService<IAccountSettingManager>().DeleteAccountSetting(OldAccount.Identifier);

            // The count is read after the deletion, so removing the last account sends the user to
            // the landing page instead of back to a list with nothing in it.
            if (accountManager.NumberAccounts == 0)
            {
                await Locator.Current.GetService<INavigationService>().NavigateTo(new LandingPageViewModel());
            }
            else
            {
                await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
            }
        }
    }
}
