/*
 * Presents the login screen's state and commands, and signs the chosen account in to a remote
 * server before moving to the main shell. LoginCommand drives the flow: it calls Login, which
 * builds a user through CheckAuthorization (a password prompt or biometric check depending on the
 * account's security setting), and then starts the server session. Failures are recorded in
 * HasException and ExceptionMessage or shown as dialogs, and LoginCommand reads HasException to
 * decide whether to navigate. LoginIfAutoLogin must be called by the page; it runs LoginCommand
 * once per process for an active account whose settings enable auto login.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using VelreBex.Exception.Session;
using VelreBex.Server;
using VelreBex.Server.User;
using ValsaNix.Extensions;
using ValsaNix.ViewModels.Log;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.TabBar;
using PropertyChanged;
using Splat;
using Xamarin.Forms;
using VelreBex.Resx;
using VelreBex;
using static ValsaNix.Views.Account.SecuritySetting;
using Plugin.Fingerprint;
using Acr.UserDialogs;
using System.Collections.Generic;
using Plugin.Fingerprint.Abstractions;
using Microsoft.AppCenter.Analytics;

namespace ValsaNix.ViewModels.Login
{
    /// <summary>
    /// Login view model.
    /// </summary>
    public class LoginViewModel : INavigationModel, IEnableLogger, INotifyPropertyChanged
    {
        /// <summary>
        /// Device abstraction passed to the AsyncCommand built for LoginCommand; the constructor
        /// always fills it, falling back to a FormsDeviceWrapper.
        /// </summary>
        private readonly IXamarinFormsDevice formsDevice;

        /// <summary>
        /// The account manager.
        /// </summary>
        private IAccountManager accountManager;

        /// <summary>
        /// The account login command.
        /// </summary>
        private ICommand loginCommand;

        /// <summary>
        /// The open account list command.
        /// </summary>
        private ICommand openAccountList;

        /// <summary>
        /// The close account list command.
        /// </summary>
        private ICommand closeAccountList;

        /// <summary>
        /// The command to navigate to the log page
        /// </summary>
        private ICommand showLogCommand;

        /// <summary>
        /// The is account list open.
        /// </summary>
        private bool isAccountListOpen = false;

        /// <summary>
        /// The account list view model.
        /// </summary>
        private AccountListViewModel accountListViewModel;

        /// <summary>
        /// The navigation type.
        /// </summary>
        private NavigationType navigationType = NavigationType.Replace;

        /// <summary>
        /// The has exception.
        /// </summary>
        private bool hasException = false;

        /// <summary>
        /// The exception message.
        /// </summary>
        private string exceptionMessage = default(string);

        /// <summary>
        /// Only attempt to autologin in when the app is first loaded.
        /// </summary>
        public static bool IsInitalAutoLoginAttempt { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValsaNix.ViewModels.Login.LoginViewModel"/> class.
        /// </summary>
        /// <param name="formsDevice">Forms device setter.</param>
        public LoginViewModel(IXamarinFormsDevice formsDevice = null)
        {
            // A caller can inject its own device, for example in tests; otherwise the default
            // wrapper is used.
            this.formsDevice = formsDevice ?? new FormsDeviceWrapper();

            ShowLogCommand = new Command(() =>
            {
                // Pushes a new log page each time the command runs; nothing checks whether one is
                // already open.
                NavigateToLogPage();
            });

            // The async command receives this.formsDevice below, so the field must be set before
            // this line runs.
            LoginCommand = new AsyncCommand(
                                    async (arg) =>
                                    {
                                        try
                                        {
                                            // The argument is used directly if it is already a
                                            // server; otherwise the active account is fetched and
                                            // logged in through Login, which sets HasException on
                                            // failure.
                                            var server = arg as VelreBex.Server.IRemoteServer ?? await Login(await AccountManager.GetActiveAccount());
                                            // Login reports failure only through HasException, so
                                            // this check is what keeps a failed login from
                                            // switching accounts and navigating.
                                            if (HasException)
                                            {
                                                return;
                                            }

                                            var accountSettingManager = Locator.Current.GetService<IAccountSettingManager>();
                                            // Marks the logged-in user's settings as current
                                            // before any page that may read them is created.
                                            accountSettingManager.SetCurrentAccountSetting(server.User.Identifier);

                                            // iPad gets the split-view layout; every other device
                                            // and platform gets the app shell.
                                            if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
                                            {
                                                var splitView = new SplitViewModel();

                                                await Locator.Current.GetService<INavigationService>()
                                                    .NavigateTo(splitView)
                                                        .ContinueWith((task) =>
                                                        {
                                                            // The server is handed over only after navigation
                                                            // has finished, so the pushed view model starts
                                                            // without a server and receives it in the
                                                            // continuation.
                                                            splitView.Server = server;
                                                        });
                                            }
                                            else
                                            {
                                                var appShell = new AppShellViewModel();

                                                await Locator.Current.GetService<INavigationService>()
                                                                     .NavigateTo(appShell)
                                                                        .ContinueWith((task) =>
                                                                        {
                                                                            appShell.Server = server;
                                                                        });
                                            }
                                        }
                                        catch (OperationCanceledException) { }
                                    },
                                    this.formsDevice);

            OpenAccountList = new Command(() =>
            {
                try
                {
                    // Navigation errors are logged as warnings and shown to the user instead of
                    // being rethrown out of the command.
                    Locator.Current.GetService<INavigationService>().NavigateTo(AccountListViewModel);
                }
                catch (Exception exception)
                {
                    this.Log().Warn($"Exception: {exception}");
                    // A blank exception message shows no dialog; AlertMessage then only clears
                    // HasException.
                    AlertMessage(exception.Message);
                }
            });

            // Resolved from the Splat service locator; the login flow and auto login both depend
            // on it being registered.
            AccountManager = Locator.Current.GetService<IAccountManager>();
            // The list view model gets a back reference so it can reach this login view model.
            AccountListViewModel = new AccountListViewModel(null) { LoginViewModel = this };
        }

        /// <summary>
        /// Gets or sets the account manager.
        /// </summary>
        /// <value>The account manager.</value>
        public IAccountManager AccountManager
        {
            get => accountManager;
            set
            {
                // Every setter in this class follows the same guard: assigning an equal value
                // raises no PropertyChanged, so bindings refresh only on a real change.
                if (Equals(accountManager, value))
                {
                    return;
                }

                accountManager = value;
                OnPropertyChanged(nameof(AccountManager));
            }
        }

        /// <summary>
        /// Account login command.
        /// </summary>
        /// <value>The account login command.</value>
        public ICommand LoginCommand
        {
            get => loginCommand;
            set
            {
                if (Equals(loginCommand, value))
                {
                    return;
                }

                loginCommand = value;
                OnPropertyChanged(nameof(LoginCommand));
            }
        }

        /// <summary>
        /// Open account list command.
        /// </summary>
        /// <value>The open account list command.</value>
        public ICommand OpenAccountList
        {
            get => openAccountList;
            private set
            {
                if (Equals(openAccountList, value))
                {
                    return;
                }

                openAccountList = value;
                OnPropertyChanged(nameof(OpenAccountList));
            }
        }

        /// <summary>
        /// Close account list command.
        /// </summary>
        /// <value>The close account list command.</value>
        public ICommand CloseAccountList
        {
            get => closeAccountList;
            private set
            {
                if (Equals(closeAccountList, value))
                {
                    return;
                }

                closeAccountList = value;
                OnPropertyChanged(nameof(CloseAccountList));
            }
        }

        /// <summary>
        /// Navigates to log page
        /// </summary>
        public ICommand ShowLogCommand
        {
            get => showLogCommand;
            private set
            {
                if (Equals(showLogCommand, value))
                {
                    return;
                }

                showLogCommand = value;
                OnPropertyChanged(nameof(ShowLogCommand));
            }
        }

        /// <summary>
        /// Is account list open
        /// </summary>
        /// <value>Open state of account list</value>
        public bool IsAccountListOpen
        {
            get => isAccountListOpen;
            set
            {
                // Value types compare directly, so setting the same bool twice fires only once.
                if (isAccountListOpen == value)
                {
                    return;
                }

                isAccountListOpen = value;
                OnPropertyChanged(nameof(IsAccountListOpen));
            }
        }

        /// <summary>
        /// Gets or sets the account list view model.
        /// </summary>
        /// <value>The account list view model.</value>
        public AccountListViewModel AccountListViewModel
        {
            get => accountListViewModel;
            set
            {
                if (Equals(accountListViewModel, value))
                {
                    return;
                }

                accountListViewModel = value;
                OnPropertyChanged(nameof(AccountListViewModel));
            }
        }

        /// <summary>
        /// Gets or sets the navigation type.
        /// </summary>
        /// <value>The navigation type.</value>
        public NavigationType NavigationType
        {
            get => navigationType;
            set
            {
                if (navigationType == value)
                {
                    return;
                }

                navigationType = value;
                OnPropertyChanged(nameof(NavigationType));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this view model has exception
        /// </summary>
        public bool HasException
        {
            get => hasException;
            set
            {
                if (hasException == value)
                {
                    return;
                }

                hasException = value;
                OnPropertyChanged(nameof(HasException));
            }
        }

        /// <summary>
        /// Gets or sets the exception message
        /// </summary>
        public string ExceptionMessage
        {
            get => exceptionMessage;
            private set
            {
                // Ordinal comparison: messages that differ only in case or culture still count as
                // changes.
                if (string.Equals(exceptionMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                exceptionMessage = value;
                OnPropertyChanged(nameof(ExceptionMessage));
            }
        }

        /// <summary>
        /// Event that occurs when property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Logins if autologin
        /// </summary>
        /// <returns>A task.</returns>
        public async Task LoginIfAutoLogin()
        {
            // The flag is static, so it is shared by every instance; only the first call in the
            // process can trigger auto login. It is cleared before the awaits, so a second call
            // made while the first is still awaiting returns at once.
            if (IsInitalAutoLoginAttempt)
            {
                IsInitalAutoLoginAttempt = false;

                var accountSettingManager = Locator.Current.GetService<IAccountSettingManager>();
                // With no active account nothing happens, but the one attempt is still used up.
                var active = await AccountManager.GetActiveAccount();

                if (active != null)
                {
                    var activeAccountsSetting = accountSettingManager.GetAccountSetting(active.Identifier);
                    if (activeAccountsSetting.AutoLogin)
                    {
                        Analytics.TrackEvent("Auto Login");
                        // Passes the account itself as the command argument; unless that object is
                        // a server, the command fetches the active account again and logs in
                        // through Login.
                        LoginCommand.Execute(active);
                    }
                }
            }
        }

        /// <summary>
        /// Login the account.
        /// </summary>
        /// <returns>A task.</returns>
        /// <param name="account">Account.</param>
        public async Task<VelreBex.Server.IRemoteServer> Login(Models.Account.Account account)
        {
            // The account's settings may be missing; then RootId is passed as null through the
            // null-conditional.
            var accountSetting = Locator.Current.GetService<IAccountSettingManager>().GetAccountSetting(account.Identifier);
            
            // The authorization check is handed to CreateUser as a callback bound to this account,
            // so the password or biometric prompt happens inside user creation.
            var user = await account.CreateUser(accountSetting?.RootId, () => CheckAuthorization(account));

            var server = new RemoteServer(user);
            // SAML users get their own error handling; other users take the else branch.
            if (user is ISamlUser)
            {
                // While the app is in the background, the SAML server is returned without logging
                // in; HasException keeps whatever value it had from before.
                if (VelreBex.VelreBex.IsInBackground)
                {
                    // This early return also skips the analytics event at the end.
                    return server;
                }

                try
                {
                    await server.Login();
                    // A successful login clears any earlier failure so LoginCommand continues to
                    // navigation.
                    HasException = false;
                }
                catch (LoginException exception)
                {
                    HasException = true;
                    // Known login failures are shown as a dialog picked by reason; HasException
                    // stays true so LoginCommand stops.
                    DisplayLoginError(exception);
                }
                catch (TaskCanceledException)
                {
                    HasException = true;
                    // A cancelled SAML login counts as a failure but clears the message, so no
                    // error text is left over.
                    ExceptionMessage = string.Empty;
                }
                catch (Exception ex)
                {
                    HasException = true;
                    // Any other error keeps its message in ExceptionMessage for the view to bind
                    // to, with no dialog here.
                    ExceptionMessage = ex.Message;
                }
            }
            else
            {
                try
                {
                    await server.Login();
                    HasException = false;
                }
                catch (Exception exception)
                {
                    // Set first so each failing path begins marked as failed; the branches below
                    // may clear it again.
                    HasException = true;

                    if (exception is LoginException loginException)
                    {
                        switch (loginException.Reason)
                        {
                            case LoginException.ErrorReason.LicenseExpired:
                                this.Log().Info("Licence expired alert is triggered in AppShellViewModel");
                                // Cleared so LoginCommand still navigates with the returned
                                // server; per the log line, the expired-licence alert comes from
                                // AppShellViewModel.
                                HasException = false;
                                break;
                            case LoginException.ErrorReason.NotFoud:
                                await DisplayLoginError(loginException);
                                // After the not-found dialog, the flag is cleared too, so
                                // LoginCommand also goes on to navigation.
                                HasException = false;
                                break;

                            default:
                                // Other reasons show the raw exception text under the generic
                                // failed-login title.
                                await AlertMessage(exception.Message, AppResources.Login_Error_Failed_Title);
                                break;
                        }
                    }
                    else
                    {
                        await AlertMessage(exception.Message, AppResources.Login_Error_Failed_Title);
                    }
                }
            }

            // Recorded after every path that reaches here, successful or not, tagged by whether
            // the account uses SAML.
            Analytics.TrackEvent("Login", new Dictionary<string, string> {
                { "type", account.IsSaml ? "saml" : "username"}
            });

            // The server is returned even after a failure; callers must check HasException before
            // using it.
            return server;
        }

        /// <summary>
        /// Check if the user is allowed to log in
        /// </summary>
        /// <returns>task</returns>
        public async Task<bool> CheckAuthorization(Models.Account.Account account, SettingType? overrideSetting = null)
        {
            // The event records the setting actually checked, so a recursive password fallback is
            // tracked as its own event.
            Analytics.TrackEvent("Check Auth", new Dictionary<string, string> {
                { "type", (overrideSetting ?? account.Security).ToString() }
            });

            // An override replaces the account's own setting; the method passes
            // SettingType.Password when it calls itself for a password prompt.
            switch (overrideSetting ?? account.Security)
            {
                case SettingType.Default:
                    // Default security needs no check when a password is already stored; only an
                    // empty password triggers the prompt.
                    if (string.IsNullOrEmpty(account.Password))
                    {
                        if (await CheckAuthorization(account, SettingType.Password))
                        {
                            // After a successful prompt, the account now holding the typed
                            // password is written back, replacing the stored account with the same
                            // identifier.
                            await Locator.Current.GetService<IAccountManager>().ReplaceAccount(account.Identifier, account);
                            return true;
                        }

                        return false;
                    }

                    return true;
                case SettingType.Touch:
                case SettingType.Face:
                    // Biometric accounts without a stored password fall back to the prompt first,
                    // the same way as Default.
                    if (string.IsNullOrEmpty(account.Password))
                    {
                        if (await CheckAuthorization(account, SettingType.Password))
                        {
                            await Locator.Current.GetService<IAccountManager>().ReplaceAccount(account.Identifier, account);
                            return true;
                        }

                        return false;
                    }

                    // Passing false asks whether biometric authentication itself is available, not
                    // a device passcode alternative.
                    var fingerPrintAvailble = await CrossFingerprint.Current.IsAvailableAsync(false);
                    if (!fingerPrintAvailble)
                    {
                        var message = AppResources.Login_FingerprintAuthenticationNotAvailable;
                        await UserDialogs.Instance.AlertAsync(message);
                        // With no biometrics available the user is told and then prompted; this
                        // fallback does not write the account back through ReplaceAccount.
                        return await CheckAuthorization(account,  SettingType.Password);
                    }

                    var authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                    // Stays empty when the device reports neither face nor fingerprint.
                    var authenticationMessage = string.Empty;
                    if (authenticationType.Equals(AuthenticationType.Face))
                    {
                        authenticationMessage = AppResources.Login_FaceIdAuthentication;
                    } 
                    else if (authenticationType.Equals(AuthenticationType.Fingerprint))
                    {
                        authenticationMessage = AppResources.Login_FingerprintAuthentication;
                    }

                    var result = await CrossFingerprint.Current.AuthenticateAsync(authenticationMessage);
                    // Errors, fallback requests and lockouts fall back to the password prompt; any
                    // status not listed here returns false and blocks the login.
                    switch (result.Status)
                    {
                        case FingerprintAuthenticationResultStatus.Succeeded:
                            return true;
                        case FingerprintAuthenticationResultStatus.Unknown:
                        case FingerprintAuthenticationResultStatus.FallbackRequested:
                        case FingerprintAuthenticationResultStatus.TooManyAttempts:
                        case FingerprintAuthenticationResultStatus.UnknownError:
                        case FingerprintAuthenticationResultStatus.NotAvailable:
                            return await CheckAuthorization(account, SettingType.Password);
                        default:
                            return false;
                    }

                case SettingType.Password:
                    // Cancellable prompt with masked input; the button and prompt texts come from
                    // resources.
                    var config = new PromptConfig
                    {
                        IsCancellable = true,
                        CancelText = AppResources.SwitchAccount_ButtonLabel_Cancel,
                        OkText = AppResources.LandingPage_Login,
                        InputType = Acr.UserDialogs.InputType.Password,
                        Message = AppResources.Login_EnterPassword,
                        Placeholder = AppResources.Account_Password
                    };

                    var promtResult = await Locator.Current.GetService<IUserDialogs>().PromptAsync(config);
                    // Cancelling the prompt refuses authorization, with no further prompt.
                    if (!promtResult.Ok)
                    {
                        // User cancel
                        return false;
                    }

                    // The typed text is stored on the account object and accepted without checking
                    // it here; whether it is right is decided when the server logs in.
                    account.Password = promtResult.Text;
                    return true;
            }

            // Reached only for a security setting that none of the cases above handle, which is
            // refused.
            return false;
        }

        /// <summary>
        /// Displays the general login error message.
        /// </summary>
        /// <param name="error">error message to display.</param>
        /// <returns>A Task</returns>
        internal static async Task DisplayLoginError(LoginException error)
        {
            // Static so it can be used without an instance; dialogs come from the registered
            // IUserDialogs service.
            var dialogs = Locator.Current.GetService<IUserDialogs>();
            // Each known reason maps to a resource string; most reuse the same string for message
            // and title. A reason without a case shows nothing and returns at once.
            switch (error.Reason)
            {
                case LoginException.ErrorReason.WrongCredentials:
                    await dialogs.AlertAsync(AppResources.Login_Error_Creds_Message,
                                             AppResources.Login_Error_Creds_Message);
                    break;

                case LoginException.ErrorReason.ServerProblem:
                    // The interpolation yields the same text as the resource itself.
                    await dialogs.AlertAsync($"{AppResources.Login_Error_Server_Message}",
                                             AppResources.Login_Error_Server_Message);
                    break;

                case LoginException.ErrorReason.LicenseExpired:
                    await dialogs.AlertAsync(AppResources.Login_Error_License_Expired,
                                             AppResources.Login_Error_License_Expired);
                    break;

                case LoginException.ErrorReason.LicenseLimit:
                    await dialogs.AlertAsync(AppResources.Login_Error_License_Message,
                                             AppResources.Login_Error_License_Message);
                    break;

                case LoginException.ErrorReason.NotFoud:
                    // Not-found is the only case with a separate title, the generic failed-login
                    // one.
                    await dialogs.AlertAsync(AppResources.Login_Error_NotFound_Message,
                                             AppResources.Login_Error_Failed_Title);
                    break;

                case LoginException.ErrorReason.Timeout:
                    await dialogs.AlertAsync(AppResources.Login_Error_Timeout_Message,
                                             AppResources.Login_Error_Timeout_Message);
                    break;
            }
        }

        /// <summary>
        /// Alert message
        /// </summary>
        /// <param name="message">Notiification message</param>
        /// <param name="title">Notification title</param>
        /// <returns>A task.</returns>
        internal async Task AlertMessage(string message, string title = null)
        {
            // A null or empty message skips the dialog entirely, and ExceptionMessage is left as
            // it was.
            if (!string.IsNullOrEmpty(message))
            {
                AlertConfig alertConfig = new AlertConfig
                {
                    Title = title ?? AppResources.Navigation_Failing_Error,
                    Message = message,
                };
                await UserDialogs.Instance.AlertAsync(alertConfig);
                // Cleared only after the user dismisses the dialog, because the alert is awaited.
                ExceptionMessage = string.Empty;
            }

            // Runs whether or not a dialog was shown, so calling this method always ends in a
            // non-failed state.
            HasException = false;
        }

        private void NavigateToLogPage()
        {
            // The returned navigation task is not awaited, so this method returns before the log
            // page is shown.
            Locator.Current.GetService<INavigationService>()
                .NavigateTo(new LogViewModel());
        }

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when nobody has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
