using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Splat;
using ValsaNix.Models.Account;
using ValsaNix.ViewModels;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Items;
using ValsaNix.ViewModels.LandingPage;
using ValsaNix.ViewModels.Log;
using ValsaNix.ViewModels.Login;
using ValsaNix.Views.Account;
using ValsaNix.Views.LandingPage;
using ValsaNix.Views.Log;
using ValsaNix.Views.Login;
using VelreBex.Resx;
using VelreBex.Server.Session;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static ValsaNix.Views.Account.SecuritySetting;
using AWebView = Android.Webkit.WebView;

namespace Tests.Droid
{
    public class AccountJobsTests : IDisposable
    {
        private readonly List<string> alerts = new List<string>();
        private readonly List<string> prompts = new List<string>();
        private readonly Queue<string> passwords = new Queue<string>();

        public AccountJobsTests()
        {
            UserDialogs.AlertResponder = config =>
            {
                this.alerts.Add(config.Title + ": " + config.Message);
                return Task.CompletedTask;
            };
            UserDialogs.PromptResponder = config =>
            {
                this.prompts.Add(config.Message);
                return Task.FromResult(new PromptResult(this.passwords.Count > 0, this.passwords.Count > 0 ? this.passwords.Dequeue() : null));
            };
        }

        public void Dispose()
        {
            UserDialogs.AlertResponder = null;
            UserDialogs.PromptResponder = null;
            UserDialogs.ConfirmResponder = null;
            CrossFingerprint.AuthenticationType = AuthenticationType.None;
            CrossFingerprint.Authenticator = null;
            ModeDetector.OverrideModeDetector(new DefaultModeDetector());
        }

        /// <summary>
        /// The shell's view model once it is shown with a server signed in; null before.
        /// </summary>
        private static AppShellViewModel SignedIn()
        {
            var shell = Application.Current.MainPage?.BindingContext as AppShellViewModel;
            return shell?.MenuItems != null && shell.Server.SessionHandler.Session is IOnlineSession ? shell : null;
        }

        private static void Logout(AppShellViewModel shell)
        {
            shell.MenuItems.Single(item => item.Text == AppResources.ToolbarItem_Logout).Command.Execute(null);
        }

        /// <summary>
        /// Fills in the shown account page and saves it.
        /// </summary>
        private static void SaveAccount(Phone phone, string name, string user, string password, SettingType security = SettingType.Default, bool saml = false)
        {
            Assert.True(phone.Until(() => phone.Shown is AccountCreationPage));
            var account = (AccountViewModel)phone.Shown.BindingContext;
            account.NameModel.Value = name;
            account.UrlModel.Value = phone.Server.Url.ToString();
            account.SamlModel.IsSaml = saml;
            account.UserNameModel.Value = user;
            account.PasswordModel.Value = password;
            account.SecurityModel.Selected = security;
            account.SaveAccountCommand.Execute(null);
        }

        /// <summary>
        /// Makes the account from the landing page ("Log in") and shows its login page.
        /// </summary>
        private static LoginViewModel FirstAccount(Phone phone, string name, string user, string password, SettingType security = SettingType.Default, bool saml = false)
        {
            Assert.True(phone.Until(() => phone.Shown is LandingPageView));
            ((LandingPageViewModel)phone.Shown.BindingContext).LoginCommand.Execute(null);
            SaveAccount(phone, name, user, password, security, saml);
            Assert.True(phone.Until(() => phone.Shown is LoginPage));
            return (LoginViewModel)phone.Shown.BindingContext;
        }

        /// <summary>
        /// "Try the demo" signs in to the demo server (the replacement server the setting names) before the shell
        /// loads its items, so they load without an error; the server's theme colours the app; logging out returns
        /// to the start, again without an error. "Log in" on the landing page opens account creation.
        /// </summary>
        [Fact]
        public void TryTheDemoSignsInThemesTheAppAndLogsOut()
        {
            using (var phone = new Phone())
            {
                Assert.True(phone.Until(() => phone.Shown is LandingPageView));
                var landing = (LandingPageViewModel)phone.Shown.BindingContext;
                landing.LoginCommand.Execute(null);
                Assert.True(phone.Until(() => phone.Shown is AccountCreationPage));
                ((AccountViewModel)phone.Shown.BindingContext).CancelCommand.Execute(null);
                Assert.True(phone.Until(() => phone.Shown is LandingPageView));

                landing.TryCommand.Execute(null);
                Assert.True(phone.Until(() => (Application.Current.MainPage.BindingContext as AppShellViewModel)?.Server != null));
                Assert.IsType<OnlineSession>(((AppShellViewModel)Application.Current.MainPage.BindingContext).Server.SessionHandler.Session);
                Assert.True(phone.Until(() => SignedIn()?.ReportItemsViewModel.Items?.Count > 0));
                var shell = SignedIn();
                Assert.Equal("test", ((VelreBex.Server.User.ZalvonixUser)shell.Server.User).Username);
                Assert.True(phone.Until(() => Equals(Application.Current.Resources["TopBarBackgroundColor"], Color.FromHex("#1F4E79"))));

                Logout(shell);
                Assert.True(phone.Until(() => phone.Shown is LandingPageView && !(shell.Server.SessionHandler.Session is IOnlineSession)));
                phone.Until(() => false, 1);
                Assert.Empty(this.alerts);
            }
        }

        /// <summary>
        /// The consent is asked at the first start only and kept. Accounts are kept across restarts, which then
        /// open the login page and sign the active account in; a second account is added from the account list
        /// (one under a name taken saves nothing), chosen to sign in, and the other renamed and deleted. Deleting
        /// the active account activates another; deleting the last one returns to the landing page.
        /// </summary>
        [Fact]
        public void AccountsAreKeptAcrossRestartsSwitchedEditedAndDeleted()
        {
            ModeDetector.OverrideModeDetector(new Device());
            var consents = 0;
            UserDialogs.ConfirmResponder = config => Task.FromResult(config.Title != AppResources.AnalyticsPermisson_Title || ++consents > 0);
            using (var phone = new Phone())
            {
                FirstAccount(phone, "Local", "anna", "anna-secret");
                var list = AccountList(phone);
                list.CreateNewAccountCommand.Execute(null);
                SaveAccount(phone, "Local", "carl", "secret");
                Assert.True(phone.Until(() => this.alerts.Count == 1));
                Assert.Equal(1, list.AccountManager.NumberAccounts);
                ((AccountViewModel)phone.Shown.BindingContext).CancelCommand.Execute(null);
                list.CreateNewAccountCommand.Execute(null);
                SaveAccount(phone, "Reader", "ben", "ben-secret");
                Assert.True(phone.Until(() => phone.Shown is AccountListView && list.AccountManager.NumberAccounts == 2));

                Assert.True(phone.Until(() => consents == 1));
                phone.Restart();
                Assert.True(phone.Until(() => UserName(phone) == "ben"));
                Logout(SignedIn());
                list = AccountList(phone);
                Assert.Equal(new[] { "Local", "Reader" }, list.AccountManager.Accounts.Select(account => account.Name));
                list.ItemSelectedCommand.Execute(list.AccountManager.Accounts[0]);
                Assert.True(phone.Until(() => UserName(phone) == "anna"));
                Logout(SignedIn());
                list = AccountList(phone);
                list.EditCommand.Execute(list.AccountManager.Accounts[0]);
                Assert.True(phone.Until(() => phone.Shown is AccountCreationPage));
                ((AccountViewModel)phone.Shown.BindingContext).NameModel.Value = "Anna";
                ((AccountViewModel)phone.Shown.BindingContext).SaveAccountCommand.Execute(null);
                Assert.True(phone.Until(() => phone.Shown is AccountListView));
                list.DeleteCommand.Execute(list.AccountManager.Accounts.Single(account => account.Name == "Reader"));
                Assert.True(phone.Until(() => list.AccountManager.NumberAccounts == 1));

                phone.Restart();
                Assert.True(phone.Until(() => UserName(phone) == "anna"));
                Assert.Equal("Anna", Locator.Current.GetService<IAccountManager>().Accounts.Single().Name);
                Assert.True(phone.Until(() => ((ValsaNix.App)Application.Current).AnalyticRequestTask.IsCompleted));
                Assert.Equal(1, consents);
                Assert.True(Xamarin.Essentials.Preferences.Get("zalvonix.analytics_permission", false));
                Assert.Single(this.alerts);

                // Deleting the active account, first in the list, makes the next one active; deleting the last
                // one leads to the landing page.
                Logout(SignedIn());
                list = AccountList(phone);
                list.CreateNewAccountCommand.Execute(null);
                SaveAccount(phone, "Reader", "ben", "ben-secret");
                Assert.True(phone.Until(() => phone.Shown is AccountListView && list.AccountManager.NumberAccounts == 2));
                list.ItemSelectedCommand.Execute(list.AccountManager.Accounts[0]);
                Assert.True(phone.Until(() => UserName(phone) == "anna"));
                Logout(SignedIn());
                list = AccountList(phone);
                list.DeleteCommand.Execute(list.AccountManager.Accounts[0]);
                Assert.True(phone.Until(() => list.AccountManager.Accounts.Count == 1));
                Assert.Equal("Reader", list.AccountManager.ActiveAccount.Name);
                list.DeleteCommand.Execute(list.AccountManager.Accounts.Single());
                Assert.True(phone.Until(() => phone.Shown is LandingPageView));
            }
        }

        /// <summary>
        /// A wrong password shows the server's login error and leaves the login page; the right one opens the
        /// shell; after a restart the account that allows it signs in at once (asking for its password).
        /// </summary>
        [Fact]
        public void PasswordLoginShowsTheLoginErrorAndSignsInOnStart()
        {
            ModeDetector.OverrideModeDetector(new Device());
            using (var phone = new Phone())
            {
                var login = FirstAccount(phone, "Local", "anna", null, SettingType.Password);
                this.passwords.Enqueue("wrong");
                login.LoginCommand.Execute(null);
                Assert.True(phone.Until(() => this.alerts.Contains(AppResources.Login_Error_Creds_Message + ": " + AppResources.Login_Error_Creds_Message) && phone.Shown is LoginPage));
                Assert.Contains(AppResources.Login_Error_Failed_Title + ": WrongCredentials", this.alerts);
                Assert.Null(SignedIn());

                this.passwords.Enqueue("anna-secret");
                ((LoginViewModel)phone.Shown.BindingContext).LoginCommand.Execute(null);
                Assert.True(phone.Until(() => UserName(phone) == "anna"));

                this.passwords.Enqueue("anna-secret");
                phone.Restart();
                Assert.True(phone.Until(() => UserName(phone) == "anna"));
                Assert.Equal(3, this.prompts.Count);
            }
        }

        /// <summary>
        /// With biometrics chosen and no sensor the user is told and asked for the password instead; with a sensor
        /// that recognises the user the stored password signs in without asking.
        /// </summary>
        [Fact]
        public void BiometricLoginFallsBackToThePasswordWithoutASensor()
        {
            using (var phone = new Phone())
            {
                var login = FirstAccount(phone, "Local", "anna", "anna-secret", SettingType.Touch);
                this.passwords.Enqueue("anna-secret");
                login.LoginCommand.Execute(null);
                Assert.True(phone.Until(() => UserName(phone) == "anna"));
                Assert.Equal(new[] { ": " + AppResources.Login_FingerprintAuthenticationNotAvailable }, this.alerts);
                Assert.Single(this.prompts);

                Logout(SignedIn());
                Assert.True(phone.Until(() => phone.Shown is LoginPage));
                CrossFingerprint.AuthenticationType = AuthenticationType.Fingerprint;
                CrossFingerprint.Authenticator = reason => reason == AppResources.Login_FingerprintAuthentication ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed;
                ((LoginViewModel)phone.Shown.BindingContext).LoginCommand.Execute(null);
                Assert.True(phone.Until(() => UserName(phone) == "anna"));
                Assert.Single(this.prompts);
            }
        }

        /// <summary>
        /// A cancelled corporate login leaves the login page, from which another account signs in.
        /// A corporate login shows the identity provider's page; when the page posts its response on to the server
        /// (played here as a followed link; the page's body is read through its scripts), the response found in it signs in.
        /// Logging out shows the identity provider's sign-out page before the start.
        /// </summary>
        [Fact]
        public void SamlLoginReadsTheResponseFromTheProviderPageAndLogoutVisitsItsSignOut()
        {
            using (var phone = new Phone())
            {
                FirstAccount(phone, "Corporate", null, null, saml: true).LoginCommand.Execute(null);
                Assert.True(phone.Until(() => phone.Shown is SamlAuthPage));
                ((SamlViewModel)phone.Shown.BindingContext).CancelCommand.Execute(null);
                var list = AccountList(phone);
                list.CreateNewAccountCommand.Execute(null);
                SaveAccount(phone, "Local", "anna", "anna-secret");
                Assert.True(phone.Until(() => phone.Shown is AccountListView));
                list.ItemSelectedCommand.Execute(list.AccountManager.Accounts.Single(account => account.Name == "Local"));
                Assert.True(phone.Until(() => UserName(phone) == "anna"));
                Logout(SignedIn());
                list = AccountList(phone);
                list.ItemSelectedCommand.Execute(list.AccountManager.Accounts.Single(account => account.IsSaml));
                Assert.True(phone.Until(() => phone.Shown is SamlAuthPage page && Browser(page)?.PageContent?.Contains("SAMLResponse") == true));
                Browser((ContentPage)phone.Shown).SimulateNavigation(phone.Server.Url.ToString());
                Assert.True(phone.Until(() => SignedIn()?.Server.User is VelreBex.Server.User.SamlUser));

                Logout(SignedIn());
                Assert.True(phone.Until(() => phone.Shown is SamlLogoutPage));
                var signOut = (ContentPage)phone.Shown;
                Assert.True(phone.Until(() => phone.Shown is LoginPage));
                Assert.Contains("carla@example.org is signed out", Browser(signOut).PageContent);
            }
        }

        /// <summary>
        /// An ad hoc report left with the shell shows no alert when the next user signs in: anna opens one, goes back
        /// and logs out, and ben signs in to his shell without an alert.
        /// </summary>
        [Fact]
        public void AReportLeftWithTheShellShowsNoAlertWhenTheNextUserSignsIn()
        {
            using (var phone = new Phone())
            {
                AdhocJobsTests.Open(phone, "Profit by Month");
                phone.Activity.OnBackPressed();
                Assert.True(phone.Until(() => phone.Shown.BindingContext is ItemsViewModel));
                Logout(SignedIn());
                FirstAccount(phone, "Reader", "ben", "ben-secret").LoginCommand.Execute(null);
                Assert.True(phone.Until(() => UserName(phone) == "ben"));
                Assert.Empty(this.alerts);
            }
        }

        /// <summary>
        /// Two swipes over the login page open the log viewer, which lists the log files the app's logger writes
        /// and shows the one picked.
        /// </summary>
        [Fact]
        public void TheLoginPagesGestureOpensTheLogWithTheAppsLogFiles()
        {
            using (var phone = new Phone())
            {
                FirstAccount(phone, "Local", "anna", "anna-secret");
                var area = ((AbsoluteLayout)((ContentPage)phone.Shown).Content).Children[1];
                var gesture = (IPanGestureController)area.GestureRecognizers.OfType<LogPanGestureRecognizer>().Single();
                gesture.SendPanCompleted(area, 1);
                System.Threading.Thread.Sleep(10);
                gesture.SendPanCompleted(area, 1);
                Assert.True(phone.Until(() => phone.Shown is LogPage));

                var log = (LogViewModel)phone.Shown.BindingContext;
                var file = Assert.Single(log.FileNamePaths).Value;
                log.ExtractLogCommand.Execute(file);
                Assert.True(phone.Until(() => log.LogBody?.Contains("INFO|ValsaNix.Droid.MainActivity|IsInBackground: false") == true));
            }
        }

        private static string UserName(Phone phone)
        {
            return (SignedIn()?.Server.User as VelreBex.Server.User.ZalvonixUser)?.Username;
        }

        /// <summary>
        /// Opens the account list from the shown login page.
        /// </summary>
        private static AccountListViewModel AccountList(Phone phone)
        {
            Assert.True(phone.Until(() => phone.Shown is LoginPage));
            ((LoginViewModel)phone.Shown.BindingContext).OpenAccountList.Execute(null);
            Assert.True(phone.Until(() => phone.Shown is AccountListView));
            return (AccountListViewModel)phone.Shown.BindingContext;
        }

        /// <summary>
        /// The Android web view showing the page's web view.
        /// </summary>
        private static AWebView Browser(ContentPage page)
        {
            return (Platform.GetRenderer(page.Content) as WebViewRenderer)?.Control;
        }

        private sealed class Device : IModeDetector
        {
            public bool? InUnitTestRunner() => false;
        }
    }
}
