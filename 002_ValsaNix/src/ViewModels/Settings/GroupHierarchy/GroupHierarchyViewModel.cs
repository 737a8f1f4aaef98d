/*
 * Lets the user choose a report group and one of its hierarchies through two picker cells. The
 * chosen pair is kept as a root id, group id, hierarchy id and "root" joined by dashes, in both
 * the account setting and the server's user. The constructor takes report groups from an online
 * session when one is reachable. Assigning them fills the group picker, which refills the
 * hierarchy picker and writes the root. Later index changes flow back through PropertyChanged
 * handlers, so selection state lives in the picker cells and is read via SelectedGroup and
 * SelectedHierarchy.
 */
using VelreBex.Model;
using VelreBex.Resx;
using VelreBex.Server;
using VelreBex.Server.Session;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Settings.Cells;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace ValsaNix.ViewModels.Settings.GroupHierarchy
{
    public class GroupHierarchyViewModel : INavigationModel, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public PickerCellModel GroupModel { get; } = new PickerCellModel { Title = AppResources.GroupHierarchySelection_Group };
        public PickerCellModel HierarchyModel { get; } = new PickerCellModel { Title = AppResources.GroupHierarchySelection_Hierarchy };

        public GroupHierarchyViewModel(
            IServer server, AccountSetting setting)
        {
            Server = server;
            Setting = setting;
            // Later code splits Setting.RootId, so a null is first replaced by the user's root id.
            if (setting.RootId == null)
            {
                setting.RootId = server.User.RootId;
            }
            /** initialisation **/
            Sections = new List<ITableSectionModel>
            {
                new TableSectionModel
                {
                    Cells = new List<ITableCellModel>{ GroupModel, HierarchyModel}
                }
            };
            /** subscription **/
            GroupModel.PropertyChanged += (sender, arg) =>
            {
                if (arg.PropertyName == nameof(PickerCellModel.SelectedIndex))
                {
                    SelectedGroupChanged();
                }
            };
            HierarchyModel.PropertyChanged += (sender, arg) =>
            {
                // -1 is skipped because SelectedGroupChanged sets it briefly just to force a
                // notification, and rewriting the root for that transient value would be wrong.
                if (arg.PropertyName == nameof(PickerCellModel.SelectedIndex) &&
                    ((PickerCellModel)sender).SelectedIndex >= 0)
                {
                    UpdateRoot();
                }
            };

            // Groups load only for a remote server with an online session and at least one group.
            // Otherwise ReportGroups stays null and both pickers keep null Elements.
            var remoteServer = Server as IRemoteServer;
            var session = remoteServer?.SessionHandler?.Session as IOnlineSession;
            if (session != null &&
                session.ReportGroups != null &&
                session.ReportGroups.Count > 0)
            {
                // A root already stored on the setting wins; only a null or empty one is derived
                // from the session.
                if (string.IsNullOrEmpty(setting.RootId))
                    setting.RootId = GetRootID(session.RootId, session.ReportGroups);
                // Subscriptions above must already be in place, because this assignment runs
                // OnReportGroupsChanged, whose index changes depend on those handlers.
                ReportGroups = session.ReportGroups;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NavigationType navigationType = NavigationType.Stack;
        public NavigationType NavigationType
        {
            get => navigationType;
            set
            {
                if (navigationType == value) return;
                navigationType = value;
                // DoneTitle is derived from NavigationType, so bound views are told it changed as
                // well.
                OnPropertyChanged(nameof(DoneTitle));
                OnPropertyChanged();
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<ITableSectionModel> sections;
        public IList<ITableSectionModel> Sections
        {
            get => sections;
            private set
            {
                if (Equals(sections, value)) return;
                sections = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only a modal presentation gets a done button title; any other navigation type yields
        /// null.
        /// </summary>
        public string DoneTitle => NavigationType == NavigationType.Modal ? AppResources.Settings_BarButtonTitle_Done : null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand done;

        public ICommand Done
        {
            get => done;
            set
            {
                if (Equals(done, value)) return;
                done = value;
                OnPropertyChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<ReportGroup> reportGroups;
        public IList<ReportGroup> ReportGroups
        {
            get => reportGroups;
            private set
            {
                if (Equals(reportGroups, value)) return;
                reportGroups = value;
                // Derived properties are announced before the pickers are filled in
                // OnReportGroupsChanged.
                OnPropertyChanged(nameof(SelectedGroup));
                OnPropertyChanged(nameof(SelectedHierarchy));
                OnPropertyChanged(nameof(Title));
                OnReportGroupsChanged();
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// An index outside the list, including -1, falls back to the first group. For example,
        /// index 5 with three groups gives group 0, and no groups gives null.
        /// </summary>
        public ReportGroup SelectedGroup =>
            ReportGroups?.ElementAtOrDefault(GroupModel.SelectedIndex)
            ?? ReportGroups?.FirstOrDefault();
        /// <summary>
        /// Same fallback for hierarchies: -1 or too large an index yields the selected group's
        /// first hierarchy.
        /// </summary>
        public ReportHierarchy SelectedHierarchy =>
            SelectedGroup?.Hierarchies.ElementAtOrDefault(HierarchyModel.SelectedIndex)
            ?? SelectedGroup?.Hierarchies.FirstOrDefault();

        /// <summary>
        /// Missing parts become empty strings, so with no groups the title is just " - ".
        /// </summary>
        public string Title => (SelectedGroup?.Name ?? string.Empty) + " - " + (SelectedHierarchy?.Name ?? string.Empty);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IServer server;
        public IServer Server
        {
            get => server;
            set
            {
                if (Equals(server, value)) return;
                server = value;
                OnPropertyChanged();
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AccountSetting setting;
        public AccountSetting Setting
        {
            get => setting;
            set
            {
                if (Equals(setting, value)) return;
                setting = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Expects ReportGroups and Setting.RootId to be non-null. Root "g2-h7-root" splits to
        /// ["g2","h7","root"], and with groups [g1, g2] the group index becomes 1. An unknown group
        /// id keeps the current index.
        /// </summary>
        public void OnReportGroupsChanged()
        {
            GroupModel.Elements = ReportGroups.Select(g => g.Name).ToList();
            var root = Setting.RootId.Split('-');
            if (root.Length >= 2)
            {
                GroupModel.SelectedIndex =
                    -1 == ReportGroups.IndexOf(g => g.Id == root[0]) ?
                        GroupModel.SelectedIndex : ReportGroups.IndexOf(g => g.Id == root[0]);
            }
            // Called explicitly because the index setter is silent when the index is unchanged
            // (for example, staying at 0), so the hierarchy list would otherwise never be filled.
            // When the index does change, the handler has already run this once.
            SelectedGroupChanged();
        }
        private void SelectedGroupChanged()
        {
            // The hierarchy choices are rebuilt from whichever group SelectedGroup resolves to,
            // including its first-group fallback.
            HierarchyModel.Elements = SelectedGroup.Hierarchies.Select(h => h.Name).ToList();
            var root = Setting.RootId.Split('-');
            if (root.Length >= 2)
            {
                // Moving to -1 first makes the next assignment a real change even when the target
                // index equals the old one, so listeners always hear about it.
                HierarchyModel.SelectedIndex = -1; // important for selection update
                // A change here fires the handler, which calls UpdateRoot and overwrites
                // Setting.RootId; root was already read above, so this line still uses the old
                // value.
                HierarchyModel.SelectedIndex = SelectedGroup.Hierarchies.IndexOf(g => g.Id == root[1]);

                // si index hierarchie = -1 dann update index alsoindex hierarchie = 0
                if (HierarchyModel.SelectedIndex < 0)
                {
                    HierarchyModel.SelectedIndex = 0;
                }
            }
            // Also covers a root with fewer than two parts, where no index was touched and no
            // handler ran.
            UpdateRoot();
        }

        /// <summary>
        /// Writes nothing unless both a group and a hierarchy resolve. Group "g2" with hierarchy
        /// "h7" gives "g2-h7-root", stored on the server user and the setting alike so both stay in
        /// step.
        /// </summary>
        private void UpdateRoot()
        {
            if (SelectedGroup != null && SelectedHierarchy != null)
            {
                var newRoot = $"{SelectedGroup.Id}-{SelectedHierarchy.Id}-root";
                Server.User.RootId = newRoot;
                Setting.RootId = newRoot;
            }
        }

        /// <summary>
        /// Finds the group named "Mobile Demo", ignoring case, and builds a root from its first
        /// hierarchy. Returns an empty string when the group or a hierarchy is missing.
        /// </summary>
        private string GetMobileDemoRootID(IList<ReportGroup> reportGroups)
        {
            string value = String.Empty;
            ReportGroup mobileDemoReportGroup = reportGroups?.FirstOrDefault(reportGroup =>
                string.Equals(reportGroup.Name, "Mobile Demo", StringComparison.OrdinalIgnoreCase));
            ReportHierarchy mobileDemoreportHierarchy = mobileDemoReportGroup?.Hierarchies?.FirstOrDefault();
            if (mobileDemoReportGroup != null && mobileDemoreportHierarchy != null)
            {
                value = $"{mobileDemoReportGroup.Id}-{mobileDemoreportHierarchy.Id}-root";
            }

            return value;
        }

        /// <summary>
        /// A blank session root yields the demo root. Otherwise the session root is returned
        /// unchanged unless it splits into at least two parts and a demo root exists, in which case
        /// it is swapped for the demo root.
        /// </summary>
        private string GetRootID(string sessionRootID, IList<ReportGroup> reportGroups)
        {
            if (string.IsNullOrWhiteSpace(sessionRootID))
                return GetMobileDemoRootID(reportGroups);
            else
            {
                string setRootID = sessionRootID;
                var split_root = sessionRootID.Split('-');
                if (split_root?.Length >= 2)
                {
                    var reportGroupID = split_root[0];
                    var reportHierarchyID = split_root[1];
                    var reportGroup = reportGroups?.FirstOrDefault(report_Group => string.Equals(report_Group.Id, reportGroupID, StringComparison.OrdinalIgnoreCase));
                    var reportHierarchy = reportGroup?.Hierarchies?.FirstOrDefault(report_hierarchy => string.Equals(report_hierarchy.Id, reportHierarchyID, StringComparison.OrdinalIgnoreCase));
                    var mobileDemoRootID = GetMobileDemoRootID(reportGroups);
                    // The swap happens when the session root names the "Demo Reports" group and
                    // "Reports" hierarchy (case-sensitive names), or when its group or hierarchy
                    // id, matched ignoring case, is not found.
                    if (!string.IsNullOrWhiteSpace(mobileDemoRootID) &&
                        reportGroup?.Name.Equals("Demo Reports") == true &&
                        reportHierarchy?.Name.Equals("Reports") == true)
                        setRootID = mobileDemoRootID;
                    else if (!string.IsNullOrWhiteSpace(mobileDemoRootID) &&
                        (reportGroup == null || reportHierarchy == null))
                        setRootID = mobileDemoRootID;
                }
                return setRootID;
            }
        }

        /// <summary>
        /// Used both for the caller's own property and, with explicit names, for derived properties
        /// such as DoneTitle and Title.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
