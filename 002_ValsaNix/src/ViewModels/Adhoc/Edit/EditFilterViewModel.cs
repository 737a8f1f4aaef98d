using VelreBex.Helper;
using VelreBex.Resource;
using VelreBex.Server;
using VelreBex.UnifiedView;
using VelreBex.UnifiedView.DatabaseServer;
using VelreBex.UnifiedView.Model;
using VelreBex.UnifiedView.Request;
using ValsaNix.Extensions;
using ValsaNix.Models.Account;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Edit.Cells;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    public class EditFilterViewModel : IEnableLogger, INavigationModel, INotifyPropertyChanged
    {
        IXamarinFormsDevice formsDevice;

        /// <summary>
        /// ViewModel for editing the filter list.
        /// </summary>
        /// <param name="formsDevice">Device containing formatting methods</param>
        public EditFilterViewModel(IXamarinFormsDevice formsDevice = null)
        {
            // A wrapper is created when no device is passed, so main-thread dispatch always has a
            // target.
            this.formsDevice = formsDevice ?? new FormsDeviceWrapper();
        }

        private IRemoteServer _remoteServer;
        /// <summary>
        /// RemoteServer of the model.
        /// </summary>
        public IRemoteServer RemoteServer
        {
            get => _remoteServer;
            set
            {
                if (Equals(_remoteServer, value))
                {
                    return;
                }

                _remoteServer = value;
                OnPropertyChanged("RemoteServer");
            }
        }

        private AxisType axisType;
        /// <summary>
        /// AxisType (HEADER, ROW or COLUMN) which is
        /// edited with this ViewModel.
        /// </summary>
        public AxisType AxisType
        {
            get => axisType;
            set
            {
                if (axisType == value)
                {
                    return;
                }

                axisType = value;
                OnPropertyChanged("AxisType");
            }
        }

        private Action<string, HashSet<string>> _filterPathsChangeNotifier;
        /// <summary>
        /// See <see cref="EditHeaderViewModel.FilterPathsChangeNotifier"/>.
        /// </summary>
        public Action<string, HashSet<string>> FilterPathsChangeNotifier
        {
            get => _filterPathsChangeNotifier;
            set
            {
                if (Equals(_filterPathsChangeNotifier, value))
                {
                    return;
                }

                _filterPathsChangeNotifier = value;
                OnPropertyChanged("FilterPathsChangeNotifier");
            }
        }

        private HashSet<string> initialFilterPaths = new HashSet<string>();
        /// <summary>
        /// Initial when the filter was opened.
        /// </summary>
        public HashSet<string> InitialFilterPaths
        {
            get => initialFilterPaths; set
            {
                if (Equals(initialFilterPaths, value))
                {
                    return;
                }

                // Null is ignored, and the previous set stays in place.
                if (value != null)
                {
                    initialFilterPaths = value;
                    OnPropertyChanged("InitialFilterPaths");
                }
            }
        }

        UnifiedView view;
        /// <summary>
        /// Modifiable view for editing.
        /// </summary>
        public UnifiedView View
        {
            get => view; set
            {
                if (Equals(view, value))
                {
                    return;
                }

                // Assigning a different view instance starts the rebuild and the server fetch at
                // once, so SubsetDefId, AxisType, RemoteServer and InitialFilterPaths must already
                // be set. The assigned view is modified in place, not copied.
                view = value;
                OnViewChanged();
                OnPropertyChanged("View");
            }
        }

        string subsetDefId;
        /// <summary>
        /// Id of the SubsetDef to filter.
        /// </summary>
        public string SubsetDefId
        {
            get => subsetDefId;
            set
            {
                if (string.Equals(subsetDefId, value, StringComparison.Ordinal))
                {
                    return;
                }

                subsetDefId = value;
                OnPropertyChanged("SubsetDefId");
            }
        }

        string subsetName;
        /// <summary>
        /// Name of the subset to select/filter.
        /// </summary>
        public string SubsetName
        {
            get => subsetName; set
            {
                if (string.Equals(subsetName, value, StringComparison.Ordinal))
                {
                    return;
                }

                subsetName = value;
                // PageTitle is derived from SubsetName, so both changes are raised.
                OnPropertyChanged("PageTitle");
                OnPropertyChanged("SubsetName");
            }
        }

        /// <summary>
        /// Title of page.
        /// </summary>
        public string PageTitle { get { return SubsetName; } }

        /// <summary>
        /// Level from where on element should be selected.
        /// If RootLevel equals null then every structural set will be inclued.
        /// If RootLevel equals 1 then root elements will be included, if RootLevel equals 2 then
        /// subelements of root elements will be included and so on.
        /// </summary>
        private int? rootLevel;
        public int? RootLevel
        {
            get => rootLevel; set
            {
                if (Equals(rootLevel, value))
                {
                    return;
                }

                rootLevel = value;
                OnPropertyChanged("RootLevel");
            }
        }

        string rootElement;
        /// <summary>
        /// Path of element for which the subelements will be selected.
        /// </summary>
        public string RootElement
        {
            get => rootElement; set
            {
                if (string.Equals(rootElement, value, StringComparison.Ordinal))
                {
                    return;
                }

                rootElement = value;
                OnPropertyChanged("RootElement");
            }
        }

        IList<string> selectedElements;
        /// <summary>
        /// SubsetName (IDs) of all elements which are selected
        /// in the first selection field.
        /// </summary>
        public IList<string> SelectedElements
        {
            get => selectedElements;
            set
            {
                if (Equals(selectedElements, value))
                {
                    return;
                }

                selectedElements = value;
                OnPropertyChanged("SelectedElements");
            }
        }

        IDatabaseServer databaseServer;
        /// <summary>
        /// Database server associated with the selected elements.
        /// </summary>
        public IDatabaseServer DatabaseServer
        {
            get => databaseServer;
            set
            {
                if (Equals(databaseServer, value))
                {
                    return;
                }

                databaseServer = value;
                OnPropertyChanged("DatabaseServer");
            }
        }

        ICommand selected;
        /// <summary>
        /// Selected commmand
        /// </summary>
        public ICommand Selected
        {
            get => selected;
            private set
            {
                if (Equals(selected, value))
                {
                    return;
                }

                selected = value;
                OnPropertyChanged("Selected");
            }
        }

        ObservableRangeCollection<FilterCellModel> filterCells = new ObservableRangeCollection<FilterCellModel>();

        /// <summary>
        /// FilterCells
        /// </summary>
        public ObservableRangeCollection<FilterCellModel> FilterCells
        {
            get => filterCells;
            private set
            {
                if (Equals(filterCells, value))
                {
                    return;
                }

                filterCells = value;
                OnPropertyChanged("FilterCells");
            }
        }

        /// <summary>
        /// Notification of property changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Modifies the entire structure of the view depending on the subset which should be selected.
        /// Also executes the view to update the cells
        /// </summary>
        public void OnViewChanged()
        {
            string initial = View.ToXml(true);
            ModifyView(View);
            string final = View.ToXml(true);

            View.SubsetForId(SubsetDefId).ZeroSuppression = 0;
            // For a column subset the rows are skipped, for a row subset the columns, and for a
            // header both, so that the result carries the edited axis.
            switch (AxisType)
            {
                case AxisType.Column:
                    View.Rows.SwitchSkip(true);
                    break;
                case AxisType.Row:
                    View.Columns.SwitchSkip(true);
                    break;
                case AxisType.Header:
                    View.Columns.SwitchSkip(true);
                    View.Rows.SwitchSkip(true);
                    break;
            }

            // Every header other than the edited one is hidden, loses its rule and is reduced to
            // the default structural. Parent links are removed from all headers, the edited one
            // included.
            foreach (Subset header in View.Headers.GetSubsets())
            {
                if (header.Id.Equals(SubsetDefId))
                {
                    header.Hidden = false;
                }
                else
                {
                    header.Hidden = true;
                    header.Rule = null;
                    SubsetDef hsd = View.SubsetDefForId(header.Id);
                    RemoveSructuralsAndBasics(hsd);
                }

                if (header.Parent != null)
                {
                    header.XElement.Attribute(ViewCommon.ParentKey).Remove();
                }
            }

            // Other columns and rows stay visible but lose their rule and selection in the same
            // way as hidden headers.
            foreach (Subset column in View.Columns.GetSubsets())
            {
                if (!column.Id.Equals(SubsetDefId))
                {
                    column.Rule = null;
                    SubsetDef csd = View.SubsetDefForId(column.Id);
                    RemoveSructuralsAndBasics(csd);
                }
            }

            foreach (Subset row in View.Rows.GetSubsets())
            {
                if (!row.Id.Equals(SubsetDefId))
                {
                    row.Rule = null;
                    SubsetDef rsd = View.SubsetDefForId(row.Id);
                    RemoveSructuralsAndBasics(rsd);
                }
            }

            if (View != null)
            {
                var request = new ExecuteView
                {
                    UnifiedView = View
                };
                string xml = View.ToXml(false);

                try
                {
                    // UpdateCells does its own marshalling to the main thread, so the continuation
                    // can run on any thread.
                    RemoteServer.FetchRequest(request, false).ContinueWith(async task =>
                    {
                        // A result that is not ViewData leaves the cells unchanged.
                        if (await task is ViewData data)
                        {
                            UpdateCells(data);
                        }
                    });
                }
                catch (Exception e)
                {
                    this.Log().Info(e.Message);
                }
            }
        }

        /// <summary>
        /// Updates FilterCells to match the elements of the ViewData.
        /// </summary>
        /// <param name="viewData"></param>
        private void UpdateCells(ViewData viewData)
        {
            // FilterCells is bound to the page, and the fetch continuation does not run on the UI
            // thread, so every change is made on the main thread.
            formsDevice.BeginInvokeOnMainThread(() =>
            {
                // Only the first element list of the axis is used. An empty axis or an empty first
                // list leaves the cells as they are.
                if (viewData.ElementsForAxis(AxisType).Safe().Any()
                    && viewData.ElementsForAxis(AxisType)[0].Safe().Any())
                {
                    IList<AxisElement> content = viewData.ElementsForAxis(AxisType)[0];

                    // Cells are merged rather than replaced, so existing cell models keep their
                    // selection and icons. If the counts are equal, nothing changes. Example:
                    // cells A,D and content A,B,C,D. At i=1, D differs from B, so B and C are
                    // collected until D is met and are inserted at 1, giving A,B,C,D.
                    if (content.Count > FilterCells.Count())
                    {
                        for (int i = 0; i < content.Count; i++)
                        {
                            if (i < FilterCells.Count && !FilterCells[i].Element.Id.Equals(content[i].Id))
                            {
                                var toInsert = new List<FilterCellModel>();
                                for (int j = i; j < content.Count; j++)
                                {
                                    // If the current cell's id never appears in the rest of the
                                    // content, the collected cells are dropped and nothing is
                                    // inserted here.
                                    if (FilterCells[i].Element.Id.Equals(content[j].Id))
                                    {
                                        FilterCells.InsertRange(i, toInsert);
                                        break;
                                    }
                                    var fcm = CreateFilterCellModel(content[j]);
                                    toInsert.Add(fcm);
                                }
                            }
                            else if (i >= FilterCells.Count)
                            {
                                var toAdd = new List<FilterCellModel>();

                                for (int j = i; j < content.Count; j++)
                                {
                                    var fcm = CreateFilterCellModel(content[j]);
                                    toAdd.Add(fcm);
                                }
                                FilterCells.AddRange(toAdd);
                                break;
                            }
                        }
                    }
                    else if (content.Count < FilterCells.Count)
                    {
                        for (int i = 0; i < content.Count; i++)
                        {
                            var toRemove = new List<FilterCellModel>();

                            for (int j = i; j < FilterCells.Count; j++)
                            {
                                if (FilterCells[j].Element.Id.Equals(content[i].Id))
                                {
                                    if (toRemove.Count > 0)
                                    {
                                        FilterCells.RemoveRange(toRemove);
                                        // Moves the index back by the removed count, so it points
                                        // at the same cell after the list shifts.
                                        j -= toRemove.Count;
                                        toRemove.Clear();
                                    }

                                    // The last content element does not stop the scan, so cells
                                    // after its match are collected and removed as well. Example:
                                    // cells A,B,C and content A leave only A.
                                    if (i != content.Count - 1)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    toRemove.Add(FilterCells[j]);
                                    if (j == FilterCells.Count - 1)
                                    {
                                        FilterCells.RemoveRange(toRemove);
                                        j -= toRemove.Count;
                                        toRemove.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Creation of a FilterCellModel
        /// </summary>
        /// <param name="axisElement"></param>
        /// <returns></returns>
        private FilterCellModel CreateFilterCellModel(AxisElement axisElement)
        {
            FilterCellModel cellModel = new FilterCellModel(axisElement);
            // Cells whose path is already chosen start ticked, both on first load and when they
            // reappear after a drill.
            if (InitialFilterPaths.Contains(axisElement.Path))
            {
                ChangeSelectState(cellModel, true);
            }
            // The command receives the element as its parameter and keeps this cell model, so
            // Drill can refresh this cell's icon.
            cellModel.Drill = new Command(element => Drill((AxisElement)element, cellModel));
            cellModel.DrillButton = (ImageSource)GetDrillButtonIcon(axisElement);
            return cellModel;
        }

        /// <summary>
        /// Drill method to expand and collapse the selected axis elements.
        /// </summary>
        /// <param name="axisElement"></param>
        /// <param name="cellModel"></param>
        private void Drill(AxisElement axisElement, FilterCellModel cellModel)
        {
            SubsetDef subsetDef = View.SubsetDefForId(SubsetDefId);
            // Any state other than Expanded counts as collapsed, so a drill on such an element
            // expands it.
            bool expanding = subsetDef.IsPathExpanded(axisElement.Path, View.PathMode) != ExpandState.Expanded;
            subsetDef.ExpandCollapse(axisElement.Path, View.PathMode, expanding);
            // The icon is refreshed before the new fetch, because the expand state has already
            // changed.
            cellModel.DrillButton = (ImageSource)GetDrillButtonIcon(axisElement);

            // If an existing cell's path is a prefix of this element's path and that cell has a
            // higher Index, this one rebuild expands from level 2 instead of 1.
            if (FilterCells.Any(cell => axisElement.Path.StartsWith(cell.Element.Path, StringComparison.Ordinal) && axisElement.Index < cell.Element.Index))
            {
                RootLevel = 2;
            }
            // OnViewChanged reads RootLevel through GetRootLevel while it runs, before the fetch
            // starts, so RootLevel can be reset right after. Null makes later rebuilds fall back
            // to level 1.
            OnViewChanged();
            RootLevel = null;
        }

        /// <summary>
        /// Gets the icon for the drill button of a cell depending on its status.
        /// </summary>
        /// <param name="axisElement">Element for which drill button is gotten</param>
        /// <returns>Icon of drill button</returns>
        private string GetDrillButtonIcon(AxisElement axisElement)
        {
            SubsetDef subsetDef = View.SubsetDefForId(SubsetDefId);
            return subsetDef.IsPathExpanded(axisElement.Path, View.PathMode) == ExpandState.Expanded ? "ArrowDown" : "AdhocRightArrow";
        }

        /// <summary>
        /// Action for Tap event of a cell.
        /// </summary>
        /// <param name="filterCellModel"></param>
        public void CellTap(FilterCellModel filterCellModel)
        {
            // InitialFilterPaths is kept as the live selection. It is what Save hands back, so it
            // must change together with the tick state.
            if (filterCellModel.IsSelected)
            {
                ChangeSelectState(filterCellModel, false);
                InitialFilterPaths.Remove(filterCellModel.Element.Path);
            }
            else
            {
                ChangeSelectState(filterCellModel, true);
                InitialFilterPaths.Add(filterCellModel.Element.Path);
            }

            // The tick may also expand or collapse the cell, which starts a new fetch.
            ExpandCollapseCell(filterCellModel);
        }

        /// <summary>
        /// Sets the behaviour of the DrillButton.
        /// </summary>
        /// <param name="filterCellModel"></param>
        private void ExpandCollapseCell(FilterCellModel filterCellModel)
        {
            try
            {
                if (filterCellModel.DrillButton is FileImageSource fis)
                {
                    // This compares the string form of the image source with the names set by
                    // GetDrillButtonIcon. Ticking a collapsed cell expands it.
                    if (filterCellModel.IsSelected && fis.ToString().Contains("AdhocRightArrow"))
                    {
                        filterCellModel.Drill.Execute(filterCellModel.Element);
                    }
                    else if (!filterCellModel.IsSelected && fis.ToString().Contains("ArrowDown")
                                                         && string.IsNullOrWhiteSpace(
                                                             InitialFilterPaths.FirstOrDefault(path =>
                                                             {
                                                                 if (path.Contains(filterCellModel.Element.Path) &&
                                                                     path.Length > filterCellModel.Element.Path.Length)
                                                                 {
                                                                     return true;
                                                                 }
                                                                 else
                                                                 {
                                                                     return false;
                                                                 }
                                                             })))
                    {
                        filterCellModel.Drill.Execute(filterCellModel.Element);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Callback for ContentState changes in View.
        /// </summary>
        /// <param name="sender">The sender if the change</param>
        /// <param name="update">State of Update</param>
        void DataChanged(object sender, ContentState<ViewData>.Update update)
        {
            if (update.New.Content is ViewData data)
            {
                UpdateCells(update.New.Content);
            }
        }

        /// <summary>
        /// Triggers a notification about a property changes.
        /// </summary>
        /// <param name="propertyName">Notified Property</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the select state of an element to be selected (value=true) or 
        /// unselected (value=false).
        /// </summary>
        /// <param name="filterCellModel"></param>
        /// <param name="select">If true then select the filter cell, if false then unselect the filter cell</param>
        private void ChangeSelectState(FilterCellModel filterCellModel, bool select)
        {
            if (select)
            {
                filterCellModel.IsSelected = true;
                filterCellModel.CheckBox = (ImageSource)"AdhocCheck";
            }
            else
            {
                filterCellModel.IsSelected = false;
                filterCellModel.CheckBox = (ImageSource)"AdhocUncheck";
            }
        }

        /// <summary>
        /// Removes all structurals and the basic from a subset definition.
        /// </summary>
        /// <param name="subsetDef"></param>
        private void RemoveSructuralsAndBasics(SubsetDef subsetDef)
        {
            subsetDef.RemoveStructurals();

            // A default structural is added back if none remains, so the definition never ends up
            // without one.
            if (!subsetDef.HasDefaultStructural())
            {
                subsetDef.AddStructural(";0;False;;;;;;;True");
            }

            subsetDef.RemoveBasics();
        }

        /// <summary>
        /// Removes or updates various part of the view such that
        /// only one subset is filtered and with also also the correct
        /// filter settings.
        /// </summary>
        /// <param name="view"></param>
        private void ModifyView(UnifiedView view)
        {
            SubsetDef subsetDef = view.SubsetDefForId(SubsetDefId);
            Subset subset = view.SubsetForId(SubsetDefId);
            // Value throws if SubsetDefId sits on no axis, so the subset must be placed on one.
            // The axis is read from the view, not from the AxisType property.
            AxisType axisType = view.AxisPositionOfSubset(SubsetDefId).Value.Item1;

            subsetDef.TryActivateFilter();
            if (!string.IsNullOrEmpty(subsetDef.Stored))
            {
                this.Log().Debug("Stored view: " + subsetDef.Stored);
            }

            Rule rule = subset.Rule?.GetCopy();
            if (rule != null)
            {
                this.Log().Debug($"Rule: {rule}");
                this.Log().Debug($"Rule function: {rule.Function}");
            }

            if (axisType == AxisType.Header)
            {
                this.Log().Debug("Element: " + subsetDef.GetBasicFirstElement(view.PathMode));
                this.Log().Debug($"Default dimension: {subsetDef.DefaultDimension}");
            }

            this.Log().Debug($"Zero suppression: {view.ZeroSuppression >= 1}");

            subset.RemoveExcepts();
            subset.Rule = null;
            // This runs after the rule and excepts are cleared, so the restricted view keeps
            // neither.
            view.RestrictToAxis(axisType);

            if (axisType != AxisType.Header)
            {
                // Zero suppression is turned off for row and column subsets, and each subset on
                // that axis is limited, before the expansion.
                view.ZeroSuppression = 0;
                view.GetSubsetListByAxisType(axisType).ForEach(s => view.LimitSubset(s, false, true));
                ExpandToSelectedOnRowColumn(subsetDef, view);
            }
            else
            {
                // Header subsets take over the view's zero suppression instead.
                view.Headers.ZeroSuppression = view.ZeroSuppression;
                ExpandToSelectedOnHeader(subsetDef, rule, view);
            }

            // An inherited stored filter keeps its own order. Otherwise members are sorted by
            // label, ascending.
            if (subsetDef.HasStoredFilter() && subsetDef.StoredFilterInherited())
            {
                subsetDef.SortingAsis = null;
                subsetDef.Sorting = ViewCommon.SortingFilter(view.PathMode, SortingFilterType.StoredSubsetAsis);
            }
            else
            {
                subsetDef.Sorting = ViewCommon.SortingFilter(view.PathMode, SortingFilterType.SortAscending);
            }
        }

        /// <summary>
        /// Expands the view to show the respectively selected elements in Row or Column.
        /// </summary>
        /// <param name="subsetDef"></param>
        /// <param name="view"></param>
        private void ExpandToSelectedOnRowColumn(SubsetDef subsetDef, UnifiedView view)
        {
            if (subsetDef.HasDefaultStructural())
            {
                this.Log().Debug("Has default structural -> select root");
            }

            var expandStructurals = new HashSet<string>();
            var selectedElements = new HashSet<string>();

            foreach (string structural in subsetDef.GetAllStructurals())
            {
                string[] structuralParts = ViewCommon.ParseStructuralFilter(structural);
                // The first part of a structural is the element. A true flag in part 8 also marks
                // that element for expansion.
                selectedElements.Add(structuralParts[0]);

                try
                {
                    // ToBoolean throws InvalidCastException when part 8 is not a boolean. Such a
                    // structural stays selected but is not expanded.
                    if (StringHelper.ToBoolean(structuralParts[8]))
                    {
                        expandStructurals.Add(structuralParts[0]);
                    }
                }
                catch (InvalidCastException)
                {
                    //case that there is no or as-is filter
                }
            }

            if (!string.IsNullOrEmpty(subsetDef.Basic))
            {
                if (subsetDef.EmptyBasic)
                {
                    subsetDef.EmptyBasic = false;
                    subsetDef.Basic = subsetDef.Basic.Replace(";0", ";3");
                }

                // When a basic is present, the selection from the structurals is replaced by the
                // paths chosen in this model.
                selectedElements = GetSelectedElements(view);
                subsetDef.RemoveBasics();
            }

            if (subsetDef.HasStoredFilter())
            {
                subsetDef.RemoveBasics();
                subsetDef.RemoveStructurals();

                if (!subsetDef.StoredFilterInherited())
                {
                    if (!subsetDef.HasDefaultStructural())
                    {
                        // select nothing
                        subsetDef.AddStructural(";0;False;;;;;;;True");
                    }
                }
            }

            // With an inherited stored filter, nothing is expanded, and the definition stays as
            // cleared above.
            if (!subsetDef.StoredFilterInherited())
            {
                subsetDef.ExpandElements(expandStructurals, // list containing the element names
                                         selectedElements,
                                         view.PathMode,
                                         level: GetRootLevel(view)); // remaining elements are not expanded
            }
        }

        /// <summary>
        /// Expands the view to show the respectively selected elements in Header.
        /// </summary>
        /// <param name="subsetDef"></param>
        /// <param name="rule"></param>
        /// <param name="view"></param>
        private void ExpandToSelectedOnHeader(SubsetDef subsetDef, Rule rule, UnifiedView view)
        {
            var expandStructurals = new HashSet<string>();
            HashSet<string> selectedElements = new HashSet<string>();

            if (subsetDef.HasStoredFilter())
            {
                // With a stored filter, the elements to expand come from the rule if there is one,
                // otherwise from the first basic element.
                if (rule == null)
                {
                    string basicFirstElement = subsetDef.GetBasicFirstElement(view.PathMode);

                    if (!string.IsNullOrEmpty(basicFirstElement))
                    {
                        expandStructurals.Add(basicFirstElement);
                    }
                }
                else
                {
                    expandStructurals = new HashSet<string>(rule.GetElements());
                }

                subsetDef.RemoveBasics();
                subsetDef.RemoveStructurals();

                if (!subsetDef.StoredFilterInherited())
                {
                    if (!subsetDef.HasDefaultStructural())
                    {
                        // select nothing
                        subsetDef.AddStructural(";0;False;;;;;;;True");
                    }

                    int header_root = GetRootLevel(view);
                    subsetDef.ExpandElements(expandStructurals, view.PathMode, level: header_root);
                }
                else
                {
                    selectedElements = expandStructurals;
                }
            }
            else
            {
                if (rule == null)
                {
                    if (subsetDef.HasBasics())
                    {
                        var elementsToExpand = new HashSet<string>();
                        string basicFirstElement = subsetDef.GetBasicFirstElement(View.PathMode);
                        elementsToExpand.Add(basicFirstElement);
                        int header_root = GetRootLevel(view);
                        subsetDef.ExpandElements(elementsToExpand, view.PathMode, level: header_root);
                    }
                    else if (!subsetDef.DefaultDimension && subsetDef.CountStructurals() > 0)
                    {
                        // select first item in structurals list
                        string structural = subsetDef.GetAllStructurals().FirstOrDefault();
                        string[] structuralParts = ViewCommon.ParseStructuralFilter(structural);
                        subsetDef.Basic = ViewCommon.CreateBasicFilter(structuralParts[0], view.PathMode, 3);
                    }
                    else
                    {
                        // select root element and set default structural to false,
                        // by this it is ensured that only basic access will be used
                        string rootElement = GetRootElement(view);
                        // Turning DefaultDimension off makes only the basic filter apply.
                        subsetDef.DefaultDimension = false;
                        subsetDef.Basic = ViewCommon.CreateBasicFilter(rootElement, view.PathMode, 3);
                    }

                    subsetDef.ExpandBasics(view.PathMode);
                }
                else
                {
                    subsetDef.ExpandElements(new HashSet<string>(rule.GetElements()), view.PathMode, level: GetRootLevel(view));
                }
            }
        }

        /// <summary>
        /// Gets the element for which the next level of elements will be selected.
        /// If root level is null then default level (i.e. 1) will be returned.
        /// If root level is not null then this one will be taken.
        /// </summary>
        /// <param name="view">View to extract required environment information</param>
        /// <returns>Root level for expansion</returns>
        private int GetRootLevel(UnifiedView view)
        {
            // Null gives level 1. Drill sets level 2 for a single rebuild only.
            return rootLevel ?? 1;
        }

        /// <summary>
        /// Gets the element for which the next level of elements will be selected.
        /// If root element is null then first element in view will be taken.
        /// If root element is not null then this one will be taken.
        /// </summary>
        /// <param name="view">View to extract required environment information</param>
        /// <returns>Root element for expansion</returns>
        private string GetRootElement(UnifiedView view)
        {
            return RootElement;
        }

        /// <summary>
        /// Gets the selected elements, i.e. the filter paths chosen in this model.
        /// </summary>
        /// <param name="view">View of the filtered subset</param>
        /// <returns>SubsetName of selected elements</returns>
        private HashSet<string> GetSelectedElements(UnifiedView view)
        {
            return InitialFilterPaths;
        }

        public NavigationType NavigationType => NavigationType.Stack;

        public void Save()
        {
            // The same set instance is passed on, not a copy. Taps made after saving therefore
            // still change the set the receiver holds.
            FilterPathsChangeNotifier?.Invoke(SubsetDefId, InitialFilterPaths);
        }
    }
}
