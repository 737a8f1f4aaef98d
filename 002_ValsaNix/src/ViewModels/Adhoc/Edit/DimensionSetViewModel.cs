using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using VelreBex.Resx;
using VelreBex.Server;
using VelreBex.UnifiedView;
using VelreBex.UnifiedView.DatabaseServer;
using VelreBex.UnifiedView.Model;
using ValsaNix.Extensions;
using ValsaNix.Models.AdHoc;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using ValsaNix.Views.Account;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Splat;
using Xamarin.Forms;
using ExColor = Xamarin.Forms.Color;
using Color = System.Drawing.Color;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
  public class DimensionSetViewModel : INavigationModel, IEnableLogger
  {
    bool isDatabasesLoaded = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:ValsaNix.ViewModels.Adhoc.Edit.DimensionSetViewModel"/> class.
    /// This constructor is used when the user selects a part of the matrix to add as Filter on View.
    /// </summary>
    /// <param name="view"></param>
    /// <param name="remoteServer"></param>
    public DimensionSetViewModel(VelreBex.UnifiedView.UnifiedView view, IRemoteServer remoteServer) : this()
    {
      editViewModel = new EditViewModel(view, remoteServer);
      dimensionsetType = DimensionsetType.Filter;
      this.remoteServer = remoteServer;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="T:ValsaNix.ViewModels.Adhoc.Edit.DimensionSetViewModel"/> class.
    /// </summary>
    /// <param name="editViewModel">Edit view model.</param>
    /// <param name="axisType">Axis type.</param>
    public DimensionSetViewModel(EditViewModel editViewModel, AxisType axisType) : this()
    {
      this.editViewModel = editViewModel;
      this.axisType = axisType;
      dimensionsetType = DimensionsetType.ColRow;
      ConfigureDimensionSet();

      isDatabasesLoaded = true;
    }

    // Holds the EditViewModel, given from the EditPage.
    EditViewModel editViewModel;
    // Holds the unexecuted dimensionset from the edit details.
    // on wich the user preferences are set.
    DimensionSet dimensionSet;
    AxisType axisType;
    DimensionsetType dimensionsetType;

    // RemoteServer set by constructor.
    IRemoteServer remoteServer;

    DimensionSetViewModel() {

      // Cancel goes back without calling Done, so every change made on the working copy is
      // discarded.
      CancelCommand = new Command(async () => await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this));
      DoneCommand = new Command(async () => {
        // Done runs before navigating back, so the detail or view is updated before the previous
        // page appears again.
        Done();
        await Locator.Current.GetService<INavigationService>().NavigateBackFrom(this);
      });
    }

    public string PageTitle {
      get {
        if (dimensionsetType == DimensionsetType.Filter) {
          return AppResources.DimensionSet_PageTitle_Filter;
        } else if (axisType == AxisType.Column) {
          return AppResources.DimensionSet_PageTitle_AddColumn;
        } else if (axisType == AxisType.Row) {
          return AppResources.DimensionSet_PageTitle_AddRow;
        } else {
          return String.Empty;
        }
      }
    }

    public ICommand CancelCommand { get; set; }

    public ICommand DoneCommand { get; set; }

    public IList<TableCellGroup> Cells { get; private set; }

    public NavigationType NavigationType {
      get {
        return NavigationType.Modal;
      }
    }

    public Action ResetDataSource { get; set; }

    public Action<VelreBex.UnifiedView.UnifiedView> ViewChangedAction { get; set; }

    /**
     * Cells gets configured on constructor call.
     * Since the LoadDatabase can't be called due the data not ready.
     * That's why we can't build all the cells on constructor call.
     * This happens when a user selects Add Rows/Add Columns we have to
     * have all information available to build all cells.
     * 
     */
    public async Task LoadDatabase() {
      // Only the filter-mode constructor leaves this flag false. In ColRow mode the data is
      // already loaded and the cells are already built, so this method does nothing.
      if (!isDatabasesLoaded) {
        // The handler rebuilds the copy and the cells every time the Dimensions detail reaches
        // Finished with a DimensionSet value. Any ticks not yet applied on this screen are lost
        // when that happens. It is added before the load, whose details may all finish before the
        // load returns.
        editViewModel.Add("dimensions".GetHashCode(), Detail.Identifier.Dimensions, (old, latest) => {
          if (latest.State == State.Finished && latest.Value is DimensionSet) {
            ConfigureDimensionSet();
          }
        });
        await editViewModel.LoadDatabases().ConfigureAwait(false);
        isDatabasesLoaded = true;
      }
    }

    /**
     * Rather to configure the NavigationModel EditFilterViewModel
     * here in DimensionSetViewModel we will add those on the UpdateFilterCountHandler itself.
     */
    public void NavigateToEditFilterPage(CheckMarkCellModel cellModel) {
      switch (dimensionsetType) {
        /**
         * Here the EditFilter page is called.
         * This page will genarate a `FilterPathsChangeNotifier` a `Func<string, int, HashSet<string>>`
         * 
                 # call graph
                     * DimensionSetViewModel::NavigateToEditFilterPage
                       -> Build `FilterPathsChangeNotifier`
                       -> EditFilterPage::OnCreateViewModel
                         -> notifier -> DimensionSet::DimensionSetViewModel::UpdateFilterPathsHandler
                         -> EditFilterViewModel::SetFilterPathChangeNotifier
            -> In the OnApear() method the notifier is used to update the View
           DimensionSet::DimensionSetViewModel::UpdateFilterPathsHandler updates the filterpaths addded where condition
         * 
        */
        case DimensionsetType.ColRow:
          //Deselect cell that was selected before changing seleting.
          cellModel.IsSelected = false;
          // This runs after the deselect above, so toggling turns the cell back on. Every other
          // cell is cleared and moved off the axis, which leaves the tapped dimension as the only
          // one ticked for this axis.
          ChangeCellModelState(cellModel.SubsetID);
          // The filter page needs a copy of the view that already includes the axis change just
          // made. It must not receive the EditViewModel's own view.
          var updatedView = dimensionSet.UpdateView(editViewModel.View);
          var editFilterViewModel = new EditFilterViewModel(null) {
            SubsetDefId = cellModel.SubsetID,
            SubsetName = cellModel.Text,
            RemoteServer = editViewModel.RemoteServer,
            DatabaseServer = new DatabaseServer { Server = editViewModel.RemoteServer },
            AxisType = axisType,
            FilterPathsChangeNotifier = dimensionSet.FilterPathChangeNotifier,
            InitialFilterPaths = dimensionSet.FilterPaths.ContainsKey(cellModel.SubsetID) ? dimensionSet.FilterPaths[cellModel.SubsetID] : null,
            View = updatedView.GetCopy(ViewCommon.GenerateGuid())
          };
          Locator.Current.GetService<INavigationService>()?.NavigateTo<EditFilterViewModel>(editFilterViewModel);
          break;
        /**
         * Here the filter page is called directly but there is no need to call Dimension.ChangeAxis
         * We know that it's a filter therefore we remove the AxisType
        */
        case DimensionsetType.Filter:
          var updatedPivotTableView = dimensionSet.UpdateView(editViewModel.View);
          // Since Filter does not have a case but the code has to know about the extent we need to infere the axis
          AxisType inferedAxisType = dimensionSet.SubsetGroup.FirstOrDefault(x => x.Value?.FirstOrDefault(subset => subset.Id.Equals(cellModel.SubsetID)) != null).Key;
          EditFilterViewModel filterViewModel = new EditFilterViewModel(null) {
            SubsetDefId = cellModel.SubsetID,
            SubsetName = cellModel.Text,
            RemoteServer = editViewModel.RemoteServer,
            DatabaseServer = new DatabaseServer { Server = editViewModel.RemoteServer },
            AxisType = inferedAxisType,
            FilterPathsChangeNotifier = dimensionSet.FilterPathChangeNotifier,
            InitialFilterPaths = dimensionSet.FilterPaths.ContainsKey(cellModel.SubsetID) ? dimensionSet.FilterPaths[cellModel.SubsetID] : null,
            View = updatedPivotTableView.GetCopy(ViewCommon.GenerateGuid())
          };
          Locator.Current.GetService<INavigationService>()?.NavigateTo<EditFilterViewModel>(filterViewModel);
          break;
      }
    }

    /**
     * Builds the cells depending on the type of the dimension set.
     */
    void UpdateCellModels() {
      switch (dimensionsetType) {
        case DimensionsetType.ColRow:
          var subSetList = new List<Subset>();
          // The list combines the dimensions already on this axis with the POV (Header)
          // dimensions. Dimensions on the opposite axis are never offered.
          subSetList.AddRange(dimensionSet.SubsetGroup[axisType]);
          subSetList.AddRange(dimensionSet.SubsetGroup[AxisType.Header]);
          // Ids are parsed as integers, so a non-numeric subset id throws here. Sorting by number
          // puts "10" after "9".
          subSetList.Sort((x, y) => int.Parse(x.Id).CompareTo(int.Parse(y.Id)));

          var cellModels = new List<ITableCellModel>();
          dimensionSet.DimensionDic.ForEach(subsetIdDim => {
            if (subSetList.Exists(subset => subset.Id.Equals(subsetIdDim.Key))) {
              var editedSubsetList = dimensionSet.SubsetGroup[axisType].ToList();
              cellModels.Add(new CheckMarkCellModel {
                Text = subsetIdDim.Value.Name,
                FilterCount = dimensionSet.FilterPaths.TryGetValue(subsetIdDim.Key, out var filters) ? filters.Count == 0 ? string.Empty : filters.Count > 1 ? $"{filters.Count} filters" : $"{filters.Count} filter" : string.Empty,
                IsSelected = editedSubsetList.Exists(subset => subset.Id.Equals(subsetIdDim.Key)),
                SubsetID = subsetIdDim.Key,
                CheckBox = editedSubsetList.Exists(subset => subset.Id.Equals(subsetIdDim.Key)) ? "AdhocCheck" : "AdhocUncheck",
                Tapped = new Command(subsetID => ChangeCellModelState(subsetID as String))
              });
            }
          });

          var cellGroup = new TableCellGroup(AppResources.DimensionSet_SectionTitle_Dimensions);
          cellGroup.AddRange(cellModels);

          Cells = new List<TableCellGroup> { cellGroup };
          break;
        case DimensionsetType.Filter:
          // Filter mode needs at least one column subset and one row subset. Without them no cells
          // are built, Cells keeps its earlier value, and the error alert runs without being
          // awaited.
          if (dimensionSet.SubsetGroup[AxisType.Column].FirstOrDefault() == null || dimensionSet.SubsetGroup[AxisType.Row].FirstOrDefault() == null) {
            this.Log().Info("Column or Row subset is not set");
            DisplayError(AppResources.Adhoc_DimensionSet_ColRowError);
            return;
          }
          // Only the first subset of the column axis and the first of the row axis get a cell. Any
          // further subsets on those axes are not listed.
          var column = dimensionSet.SubsetGroup[AxisType.Column].FirstOrDefault();
          var dimensionColumn = dimensionSet.DimensionDic[column.Id];
          var columnFilter = new HashSet<string>();
          var columnCell = new CheckMarkCellModel {
            Text = dimensionColumn.Name,
            FilterCount = dimensionSet.FilterPaths.TryGetValue(column.Id, out columnFilter) ? columnFilter.Count == 0 ? string.Empty : columnFilter.Count > 1 ? $"{columnFilter.Count} filters" : $"{columnFilter.Count} filter" : string.Empty,
            SubsetID = column.Id
          };

          var colCellGroup = new TableCellGroup(AppResources.DimensionSet_SectionTitle_Column);
          colCellGroup.Add(columnCell);

          var row = dimensionSet.SubsetGroup[AxisType.Row].FirstOrDefault();
          var dimensionRow = dimensionSet.DimensionDic[row.Id];
          var rowFilter = new HashSet<string>();
          var rowCell = new CheckMarkCellModel {
            Text = dimensionRow.Name,
            FilterCount = dimensionSet.FilterPaths.TryGetValue(row.Id, out rowFilter) ? rowFilter.Count == 0 ? string.Empty : rowFilter.Count > 1 ? $"{rowFilter.Count} filters" : $"{rowFilter.Count} filter" : string.Empty,
            SubsetID = row.Id
          };

          var rowCellGroup = new TableCellGroup(AppResources.DimensionSet_SectionTitle_Row);
          rowCellGroup.Add(rowCell);

          var headerSubSetList = new List<Subset>();
          headerSubSetList.AddRange(dimensionSet.SubsetGroup[AxisType.Header]);
          headerSubSetList.Sort((x, y) => int.Parse(x.Id).CompareTo(int.Parse(y.Id)));

          var headerCellModels = new List<ITableCellModel>();
          dimensionSet.DimensionDic.ForEach(subsetIdDim => {
            if (headerSubSetList.Exists(subset => subset.Id.Equals(subsetIdDim.Key))) {
              var editedSubsetList = dimensionSet.SubsetGroup[axisType].ToList();
              headerCellModels.Add(new CheckMarkCellModel {
                Text = subsetIdDim.Value.Name,
                FilterCount = dimensionSet.FilterPaths.TryGetValue(subsetIdDim.Key, out var filters) ? filters.Count == 0 ? string.Empty : filters.Count > 1 ? $"{filters.Count} filters" : $"{filters.Count} filter" : string.Empty,
                IsSelected = !dimensionSet.IsSubsetHidden(subsetIdDim.Key),
                SubsetID = subsetIdDim.Key,
                CheckBox = dimensionSet.IsSubsetHidden(subsetIdDim.Key) ?  "AdhocUncheck" : "AdhocCheck",
                Tapped = new Command(subsetID => ChangeAllCellState(subsetID))
              });
            }
          });

          var headerCellGroup = new TableCellGroup(AppResources.DimensionSet_SectionTitle_POV);
          headerCellGroup.AddRange(headerCellModels);

          Cells = new List<TableCellGroup> { colCellGroup, rowCellGroup, headerCellGroup };

          // Only filter mode asks the page to reload. In ColRow mode this method runs in the
          // constructor, before the page has set this callback.
          ResetDataSource?.Invoke();
          break;
      }
    }

    public void ChangeCellModelState(string subsetID) {
      Cells.ForEach(tableCellGroup => tableCellGroup.ToList().ForEach(cellM => {
        // The cast relies on every cell being a CheckMarkCellModel. Any other cell type would
        // throw on the SubsetID access that follows.
        var cell = cellM as CheckMarkCellModel;
        if (cell.SubsetID.Equals(subsetID)) {
          // The move is applied using the state before the toggle, so the axis membership and the
          // tick always change together.
          dimensionSet.MoveDimensionTo(axisType, subsetID, !cell.IsSelected);
          cell.IsSelected = !cell.IsSelected;
        } else {
          dimensionSet.MoveDimensionTo(axisType, cell.SubsetID, false);
          cell.IsSelected = false;
        }
        cell.CheckBox = cell.IsSelected ? "AdhocCheck" : "AdhocUncheck";
      }));
    }

    /**
     * Configures the DimensionSet this is done by
     * - Cloning itself based on the current node in dimensionset
     * - Update the DimensionSetType it's needed.
     * - Set the UpdateFilterCount Delegate.
     * - Build the cells.
     */
    void ConfigureDimensionSet() {
      // Works on a copy of the shared Dimensions detail, so ticking cells or hiding subsets
      // changes nothing in the EditViewModel until Done runs. When the detail holds no value, an
      // empty DimensionSet is used instead.
      var dimensionSet = (DimensionSet)editViewModel.Details[Detail.Identifier.Dimensions].Value ?? new DimensionSet();
      this.dimensionSet = dimensionSet.GetCopy(dimensionSet);
      this.dimensionSet.Type = dimensionsetType;
      // Registered before the cells are built. The filter page reports new counts through the
      // dimension set, and those counts are written into the cells shown here.
      this.dimensionSet.UpdateFilterCount = UpdateFilterCount;
      UpdateCellModels();
    }

    void UpdateFilterCount(string subsetId, int count) {
      // First is used only to stop the search once a cell matches. It throws when no group holds a
      // cell for subsetId.
      Cells.First(tableCellGroup => tableCellGroup.FirstOrDefault(cell => {
        if (cell is CheckMarkCellModel model && model.SubsetID.Equals(subsetId)) {
          model.FilterCount = count == 0 ? string.Empty : count > 1 ? $"{count} filters" : $"{count} filter";
          return true;
        }
        return false;
      }) != null);
    }

    void Done() {
      // Filter paths are cleared before the view is rebuilt. UpdateView is then applied twice, the
      // second time to its own output.
      dimensionSet.ClearFilterPaths();
      var updatedView = dimensionSet.UpdateView(editViewModel.View);
      updatedView = dimensionSet.UpdateView(updatedView);
      // Dimensionset type colrow is used while adding Rows or Columns in the EditPage itself
      // when dimensionsettype == filter or not ColRow then the View changes are published over the `ViewChangedActio` Delegate
      // to update the `EditViewModel.View` too matrix gets updated without user needs to press the Apply Button + Applies the filters
      switch (dimensionsetType) {
        case DimensionsetType.ColRow:
          // In ColRow mode the edited copy replaces the shared Dimensions detail and is marked
          // Finished. The Dimensions handler added in LoadDatabase reacts to that state.
          editViewModel.Update(Detail.Identifier.Dimensions, detail => {
            detail.Value = dimensionSet;
            detail.State = State.Finished;
            return detail;
          });
          break;
        case DimensionsetType.Filter:
          // In filter mode only the rebuilt view is published. The shared Dimensions detail is
          // left unchanged.
          ViewChangedAction?.Invoke(updatedView);
          break;
      }
      Console.Write(string.Empty);
    }

    async Task DisplayError(string message) {
      var dialogs = Locator.Current.GetService<IUserDialogs>();
      await dialogs.AlertAsync(message);
    }


    /**
     * Called while a user taps the cell at header.
     * This method defines the state of the cell at header by deviding
     * which is subset is hidden.
     */
    private void ChangeAllCellState(object subsetID) {
      Cells.ForEach(tableCell_Group => tableCell_Group.ToList().ForEach(cellM => {
        var cell = cellM as CheckMarkCellModel;
        // subsetID comes in as object, and this comparison is true only when it is a string with
        // the same value.
        if (cell.SubsetID.Equals(subsetID)) {
          // A ticked cell means the subset is visible. Unticking hides it and ticking shows it
          // again.
          cell.IsSelected = !cell.IsSelected;
          if (cell.IsSelected) {
            dimensionSet.ChangeSubsetHideState(cell.SubsetID, false);
          } else {
            dimensionSet.ChangeSubsetHideState(cell.SubsetID, true);
          }
          cell.CheckBox = cell.IsSelected ? "AdhocCheck" : "AdhocUncheck";
        }
      }));
    }
  }
}
