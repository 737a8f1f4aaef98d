/*
 * Backs a modal settings screen whose rows are cell models created as property initializers. The
 * constructor loads the cells from the given account and setting, then wires each switch's change
 * notifications back into Setting or Account, so edits land on those live objects at once. Copies
 * of both are taken first, and Done navigates back and then writes each object through its manager
 * only when it no longer equals its copy. Sections arranges the cells into the table, and taps on
 * the logo, cache, licenses and group rows lead to navigation or cache clearing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using VelreBex.Helper;
using VelreBex.Resource;
using VelreBex.Resx;
using VelreBex.Server;
using VelreBex.Server.Session;
using ValsaNix.Extensions;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Settings.GroupHierarchy;
using ValsaNix.ViewModels.Settings.Licenses;
using ValsaNix.ViewModels.Settings.Cells;
using ValsaNix.Views.Settings.Cells;
using PropertyChanged;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class SettingsViewModel : INavigationModel
    {
        #region Private Properties

        /// <summary>
        /// Built once from the server and the same setting instance, so the same page is pushed
        /// each time the group row is tapped and its Title follows the live RootId.
        /// </summary>
        private readonly GroupHierarchyViewModel groupHierarchyModel;
        private readonly LicenseViewModel licenseViewModel;

        /// <summary>
        /// Snapshots taken before any handler can change Setting or Account;
        /// SaveAccountSettingsAndAccount compares against them to skip writes when Equals finds no
        /// difference.
        /// </summary>
        private AccountSetting originalAccountSetting;
        private Models.Account.Account originalAccount;

        #endregion

        #region Public Properties

        public string Title => AppResources.Settings_PageTitle;
        public string DoneTitle => AppResources.Settings_BarButtonTitle_Done;

        public LogoCellModel LogoModel { get; } = new LogoCellModel();

        public SwitchCellModel AutoLoginModel { get; } = new SwitchCellModel { Title = AppResources.Settings_AutoLogin };
        public SwitchCellModel FilterByDeviceModel { get; } = new SwitchCellModel { Title = AppResources.Settings_FilterByDevice };
        public SwitchCellModel OrientiationModel { get; } = new SwitchCellModel { Title = AppResources.Settings_LoadWith_PredefinedOrientation };

        public SwitchCellModel OfflineModeModel { get; } = new SwitchCellModel { Title = AppResources.Settings_EnableOfflineMode };
        public ButtonCellModel ClearCacheModel { get; } = new ButtonCellModel { Title = AppResources.Settings_ClearCache };

        public AccountSecurityCellModel SecurityModel { get; } = AccountSecurityCellModel.Create();

        public DetailCellModel KnowledgeBaseModel { get; } = new DetailCellModel { Title = AppResources.Settings_KnowledgeBase };
        /// <summary>
        /// Resolved through the Splat locator during field initialization, so IVersionService must
        /// be registered before this view model is constructed.
        /// </summary>
        public InformationCellModel AppVersionModel { get; } = new InformationCellModel { Title = AppResources.Settings_AppVersion, Information = Locator.Current.GetService<IVersionService>().VersionString };
        public InformationCellModel BackendVersionModel { get; } = new InformationCellModel { Title = AppResources.Settings_BackendVersion };

        public DetailCellModel LicensesModel { get; } = new DetailCellModel { Title = AppResources.Settings_Acknowledgements };

        public InformationCellModel GroupHierarchyCellModel { get; } = new InformationCellModel { Title = AppResources.Settings_ReportGroup };

        /// <summary>
        /// Replaced as a whole by UpdateSections; with the AddINotifyPropertyChangedInterface
        /// weaving, the assignment raises PropertyChanged for bindings.
        /// </summary>
        public IList<ITableSectionModel> Sections { get; private set; }
        public Models.Account.Account Account { get; private set; }
        public AccountSetting Setting { get; }
        public IServer Server { get; }

        public ICommand Done { get; private set; }
        #endregion

        #region Constructors

        public SettingsViewModel(Models.Account.Account account, AccountSetting setting, IServer server)
        {
            groupHierarchyModel = new GroupHierarchyViewModel(server, setting);
            licenseViewModel = new LicenseViewModel();
            Account = account;
            Setting = setting;
            // The copies must come before FillPreviousSettings and the handler wiring below,
            // because those handlers write straight into setting and account.
            originalAccountSetting = setting.GetCopy();
            originalAccount = account.GetCopy();
            Server = server;

            // Runs before the PropertyChanged subscriptions below are attached, so pushing the
            // stored values into the switches does not write back into Setting or Account.
            FillPreviousSettings();
            // Navigating back is awaited first and the save follows; DisableDuringExecution is set
            // on the command.
            Done = new AsyncCommand(async () =>
            {
                await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
                await SaveAccountSettingsAndAccount();
            }) { DisableDuringExecution = true };

            LogoModel.Tapped = new Command(async () => await NavigateToAccount());
            ClearCacheModel.Tapped = new Command(async () => await ClearingCache());
            KnowledgeBaseModel.Tapped  = new Command(async () =>
            {
                await Browser.OpenAsync("https://knowledgebase.example/knowledgebase");
            });

            LicensesModel.Tapped = new Command(async () =>
            {
                await Locator.Current.GetService<INavigationService>().NavigateTo(licenseViewModel);
            });

            GroupHierarchyCellModel.Tapped = new Command(async () =>
            {
                await Locator.Current.GetService<INavigationService>().NavigateTo(groupHierarchyModel);
            });

            // Keeps the group row's text in step with the hierarchy page's Title whenever RootId
            // changes on the shared setting, for example after a group is picked there.
            Setting.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(setting.RootId))
                {
                    GroupHierarchyCellModel.Information = groupHierarchyModel.Title;
                }
            };
            // Sets the starting text, since the handler above only fires on later changes.
            GroupHierarchyCellModel.Information = groupHierarchyModel.Title;

            // A backend version is shown only when the server is an IRemoteServer whose session is
            // an IOnlineSession; otherwise the as-casts give null and the row shows "N/A".
            var session = (Server as IRemoteServer)?.SessionHandler.Session as IOnlineSession;
            if (session != null)
            {
                BackendVersionModel.Information = session.Version.ToString();
            }
            else
            {
                BackendVersionModel.Information = "N/A";
            }

            // Each switch handler checks the property name so that other notifications from the
            // cell do not overwrite the setting.
            AutoLoginModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(AutoLoginModel.IsOn))
                {
                    Setting.AutoLogin = AutoLoginModel.IsOn;
                }
            };

            FilterByDeviceModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(FilterByDeviceModel.IsOn))
                {
                    Setting.FilterByDevice = FilterByDeviceModel.IsOn;
                }
            };

            OrientiationModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(OrientiationModel.IsOn))
                {
                    Setting.LoadWithPredifnedOrientation = OrientiationModel.IsOn;
                }
            };

            OfflineModeModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(OfflineModeModel.IsOn))
                {
                    Setting.OfflineMode = OfflineModeModel.IsOn;
                }
            };

            // Copies the selection into Account on every notification from the security cell,
            // without checking the property name.
            SecurityModel.PropertyChanged += (sender, args) =>
            {
                Account.Security = SecurityModel.Selected;
            };

            UpdateSections();
        }

        #endregion

        #region INavigationModel

        public NavigationType NavigationType => NavigationType.Modal;

        #endregion

        #region Private Methods

        /// <summary>
        /// Null-conditional reads fall back to false or the default security type when Account or
        /// Setting is null. It is called again after the account is reloaded from the account page.
        /// </summary>
        private void FillPreviousSettings()
        {
            LogoModel.AccountName = Account?.Name;
            LogoModel.Server = Account?.Url;

            AutoLoginModel.IsOn = Setting?.AutoLogin ?? false;
            FilterByDeviceModel.IsOn = Setting?.FilterByDevice ?? false;
            OrientiationModel.IsOn = Setting?.LoadWithPredifnedOrientation ?? false;
            OfflineModeModel.IsOn = Setting?.OfflineMode ?? false;
            SecurityModel.Selected = Account?.Security ?? Views.Account.SecuritySetting.SettingType.Default;
        }

        /// <summary>
        /// Builds the table in a fixed order: logo, account, optional security, report, cache, then
        /// an untitled information section. Account must not be null here, because IsSaml is read
        /// without a null check.
        /// </summary>
        private void UpdateSections()
        {
            var sections = new List<ITableSectionModel>();
            sections.Add(new TableSectionModel {Cells = new List<ITableCellModel> {LogoModel}});
            sections.Add(new TableSectionModel { Title = AppResources.Settings_Account_SectionTitle, Cells = new List<ITableCellModel> { AutoLoginModel } });
            // SAML accounts get no security section, so the SecurityModel row is hidden for them.
            if (!Account.IsSaml)
            {
                sections.Add(new TableSectionModel { Title = AppResources.Settings_Security_SectionTitle, Cells = new List<ITableCellModel> { SecurityModel } });
            }
            sections.Add(new TableSectionModel { Title = AppResources.Settings_Report_SectionTitle, Cells = new List<ITableCellModel> { GroupHierarchyCellModel, FilterByDeviceModel, OrientiationModel } });
            sections.Add(new TableSectionModel { Title = AppResources.Settings_Cache_SectionTitle, Cells = new List<ITableCellModel> { OfflineModeModel, ClearCacheModel } });
            sections.Add(new TableSectionModel { Cells = new List<ITableCellModel> { KnowledgeBaseModel, LicensesModel, AppVersionModel, BackendVersionModel } });
            Sections = sections;
        }

        /// <summary>
        /// Does nothing for servers that are not IRemoteServer; for remote ones, the item resource
        /// reload starts only after the cache clear has completed.
        /// </summary>
        private async Task ClearingCache()
        {
            var server = Server;
            if (server is IRemoteServer remoteServer)
            {
                await remoteServer.CacheServer.ClearCache();
                await ((IAbstractResource)remoteServer.ItemResource).UserReload();
            }
        }

        /// <summary>
        /// Opens the account editor on the navigation stack rather than modally, starting from the
        /// current security choice.
        /// </summary>
        private async Task NavigateToAccount()
        {
            var viewModel = new AccountViewModel(Account, true, null) { NavigationType = NavigationType.Stack };
            viewModel.SecurityModel.Selected = SecurityModel.Selected;
            // Runs after the account page saves. The account is read again by the server user's
            // identifier, the cells are refilled from it, and a new user is created with the
            // current RootId and passed to the server before the account page navigates back.
            viewModel.NavigateSavedCommand = new Command(async () =>
            {
                UpdateSections();
                var account = await Locator.Current.GetService<IAccountManager>().GetAccount(Server.User.Identifier);
                Account = account;
                FillPreviousSettings();
                var user = await Account.CreateUser(Setting?.RootId, () => Task.FromResult(true));
                Server.UpdateUser(user);
                await Locator.Current.GetService<INavigationService>().NavigateBackFrom(viewModel);
            });
            await viewModel.NavigateTo();
        }

        /// <summary>
        /// Each object is written through its own manager, keyed by Account.Identifier, only when
        /// Equals reports a difference from its constructor snapshot.
        /// </summary>
        private async Task SaveAccountSettingsAndAccount()
        {
            if (!originalAccountSetting.Equals(Setting))
            {
                Locator.Current.GetService<IAccountSettingManager>().ReplaceAccountSettings(Account.Identifier, Setting);
            }
            if (!originalAccount.Equals(Account))
            {
                await Locator.Current.GetService<IAccountManager>().ReplaceAccount(Account.Identifier, Account);
            }
        }

        #endregion
    }
}
