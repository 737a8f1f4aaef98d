/*
 * Drives an editor for an ad hoc view by keeping one Detail per concern (database, cube, stored
 * views, dimensions, zero suppression and the view itself) in the inherited Details map, and
 * reacting to changes through observers registered in AddObservers. LoadDatabases starts the
 * chain. A finished database detail makes its observer fetch cubes, and a finished cube detail
 * makes its observer fetch dimensions and stored views. These observers, like the ones for
 * dimensions and zero suppression, end in UpdateContent, which rebuilds the UnifiedView from the
 * finished details and publishes it as the view detail. Cube lists, dimension sets and stored view
 * lists are cached per database and cube, so returning to a selection can skip the server.
 * UpdateStoredView writes the current view back over the stored view that shares its Guid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using VelreBex.UnifiedView;
using VelreBex.UnifiedView.Model;
using VelreBex.UnifiedView.Request;
using System.Threading.Tasks;
using System.Linq;
using VelreBex.Server;
using VelreBex.Server.User;
using VelreBex.Request;
using System.IO.IsolatedStorage;
using Splat;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// The bindable properties below are raised through PropertyChanged, while loading state lives
    /// in the Detail entries of the DetailManager base; the observers copy finished details into
    /// these properties.
    /// </summary>
    public class EditViewModel : DetailManager, IEnableLogger, INotifyPropertyChanged
    {
        private string database;
        private Cube cube;
        private string name;
        private bool zeroSuppression;
        /// <summary>
        /// Set only by the constructor that opens an existing view; LoadOriginalDimensions uses it
        /// to tell whether the selected cube is still that view's own cube.
        /// </summary>
        private Cube initialCube;
        private string selectedStoredView;
        private string selectedColumn;
        private string selectedRow;
        /// <summary>
        /// Backing field for View, the view last built or published; UpdateContent reads it through
        /// the view detail and replaces it.
        /// </summary>
        private UnifiedView currentView;
        private IList<string> databases;
        private IList<Cube> cubes;
        private IList<Dimension> dimensionList;
        private IRemoteServer remoteServer;
        private bool isEnableUpdateStoredView;
        /// <summary>
        /// Cube detail per database name, filled after a successful cube fetch and again on each
        /// pass of UpdateContent that reaches the cube; LoadCubesForDatabase replays it instead of
        /// asking the server.
        /// </summary>
        private Dictionary<string, Detail> cubeCache = new Dictionary<string, Detail>();
        /// <summary>
        /// Dimension detail per database, then per cube name; written only by UpdateContent once a
        /// finished DimensionSet has been applied, and read by LoadDiemnsionsForCube and SetView.
        /// </summary>
        private Dictionary<string, IDictionary<string, Detail>> dimensionCache = new Dictionary<string, IDictionary<string, Detail>>();
        /// <summary>
        /// Stored views detail per database, then per cube name; written only after a fetch whose
        /// database and cube still match the selection.
        /// </summary>
        private Dictionary<string, IDictionary<string, Detail>> storedViewCache = new Dictionary<string, IDictionary<string, Detail>>();

        /// <summary>
        /// RemoteServer is assigned before InitializeDetails because the observers registered there
        /// fetch through it. Nothing is fetched here; LoadDatabases or SetView start the loading.
        /// </summary>
        public EditViewModel(IRemoteServer remoteServer)
        {
            RemoteServer = remoteServer;
            InitializeDetails();
        }

        /// <summary>
        /// Opens an existing view for editing. Assigning Name first runs UpdateContent, but there
        /// is no view detail yet and Database is still null, so CreateView returns null and nothing
        /// changes. The original view is then published as a loading view detail, and its database,
        /// cube and zero suppression are written into their details by lambdas that leave each
        /// detail's state as it was.
        /// </summary>
        public EditViewModel(UnifiedView unifiedView, IRemoteServer remoteServer)
        {
            var view = unifiedView;
            RemoteServer = remoteServer;
            InitializeDetails();

            Name = view.Name;
            // The cube is rebuilt from the view's cube name alone; LoadOriginalDimensions compares
            // initialCube only by name.
            initialCube = new Cube { Name = view.Cube };
            Update(new Detail(string.Empty, State.Loading, view), Detail.Identifier.View);            
            Update(Detail.Identifier.Database, detail =>
            {
                detail.Value = view.Database;
                return detail;
            });
            Update(Detail.Identifier.Cube, detail =>
            {
                detail.Value = initialCube;
                return detail;
            });
            Update(Detail.Identifier.ZeroSupression, detail =>
            {
                // Convert.ToBoolean treats any nonzero int as true, so a stored value of 2 turns
                // suppression on here, while SetView treats only 1 as on.
                detail.Value = Convert.ToBoolean(view.ZeroSuppression);
                return detail;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => name;
            set
            {
                if (!string.Equals(name, value, StringComparison.Ordinal))
                {
                    name = value;
                    RaisePropertyChanged();
                    // Renaming reruns UpdateContent so the built view carries the new name.
                    UpdateContent();
                }
            }
        }

        /// <summary>
        /// The setter only notifies; loading for a new database is driven by the database detail
        /// observer, not by this property.
        /// </summary>
        public string Database
        {
            get => database;
            set
            {
                if (!string.Equals(database, value, StringComparison.Ordinal))
                {
                    database = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Compared with object.Equals. The setter only notifies and starts no loading; the cube
        /// observer and SetView drive the loads.
        /// </summary>
        public Cube Cube
        {
            get => cube;
            set
            {
                if (!Equals(cube, value))
                {
                    cube = value;
                    RaisePropertyChanged();                    
                }
            }
        }

        public bool ZeroSuppression
        {
            get => zeroSuppression;
            set
            {
                if (zeroSuppression != value)
                {
                    zeroSuppression = value;
                    RaisePropertyChanged();
                    // Feeds the new value into the zero suppression detail. Its observer assigns
                    // ZeroSuppression again, which the inequality check above turns into a no-op,
                    // and then runs UpdateContent to write 1 or 0 into the view.
                    Update(Detail.Identifier.ZeroSupression, detail =>
                   {
                       detail.Value = value;                      
                       return detail;
                   });
                }
            }
        }

        /// <summary>
        /// Switches the editor to view.GetCopy(view.Guid), which passes the same Guid that the
        /// stored view lookups match on. Nothing changes unless the view names both a database and
        /// a cube.
        /// </summary>
        public void SetView(UnifiedView view)
        {
            var copiedView = view.GetCopy(view.Guid);
            var database = copiedView.Database;
            // The cube name is read only when there is a database; if either is missing, the
            // method returns before any detail changes.
            var cubeName = database != null ? copiedView.Cube : null;
            if (database == null || cubeName == null)
            {
                return;
            }

            Update(Detail.Identifier.Database, detail =>
            {
                detail.Value = database;
                // Unlike the constructor, this sets the state to Finished, which the database
                // observer requires before it assigns Database and loads the cubes.
                detail.State = State.Finished;
                return detail;
            });
            Update(Detail.Identifier.Cube, detail =>
            {
                // Values holds the cubes loaded for the current database. An empty list, or a name
                // with no match, leaves the previous cube selection in place.
                var cubeObjectList = detail.Values;
                if (cubeObjectList != null)
                {
                    var cubeList = cubeObjectList.ToList()
                                                 .ConvertAll(obj => (Cube)obj);
                    if (cubeList != null)
                    {
                        // The match uses string.Equals, which is ordinal and case-sensitive.
                        var selectedCube = cubeList.FirstOrDefault(cubeItem => cubeItem.Name.Equals(cubeName));
                        if (selectedCube != null)
                        {
                            detail.Value = selectedCube;
                        }
                    }
                }
                return detail;
            });
            Update(Detail.Identifier.ZeroSupression, detail =>
            {
                // Only 1 means on; 0 and any other number turn suppression off.
                detail.Value = copiedView.ZeroSuppression == 1;
                return detail;
            });

            // With a cached DimensionSet for this database and cube, the copied view's subsets are
            // mapped onto the cached dimensions at once. The view detail is published first
            // because the dimensions observer ends in UpdateContent, which reads the view from
            // that detail.
            if (dimensionCache.ContainsKey(database)
                && dimensionCache[database].ContainsKey(cubeName)
                && dimensionCache[database][cubeName].Value is DimensionSet cachedDimensionSet)
            {
                var dimensions = cachedDimensionSet.DimensionDic.Values.ToList();
                var dimensionSet = CreateDimensionSet(copiedView, dimensions);
                Update(new Detail(string.Empty, State.Loading, copiedView), Detail.Identifier.View);
                Update(new Detail("dimensions", State.Finished, dimensionSet), Detail.Identifier.Dimensions);
            }
            else
            {
                // Without a cached dimension set only the view is published, and the dimensions
                // detail keeps whatever it held.
                Update(new Detail(string.Empty, State.Loading, copiedView), Detail.Identifier.View);
            }
        }

        /// <summary>
        /// Does nothing when the view detail holds no view, the stored views detail holds no list,
        /// no stored view shares the view's Guid, or the server user is not a ZalvonixUser.
        /// </summary>
        public async Task UpdateStoredView()
        {
            var viewDetail = Details[Detail.Identifier.View];
            if (viewDetail.Value is UnifiedView view)
            {
                var storedViewsDetail = Details[Detail.Identifier.StoredViews];
                if (storedViewsDetail.Value is IList<StoredView> storedViewsList)
                {
                    var storedView = storedViewsList.FirstOrDefault(strdView => strdView.Guid.Equals(view.Guid));
                    if (storedView != null && RemoteServer.User is ZalvonixUser user)
                    {
                        // The view is sent as its ToXml(false) text, UTF-8 encoded and then
                        // Base64. The view and stored view observer uses the same XML form to
                        // decide whether saving is offered.
                        var viewByteArray = Encoding.UTF8.GetBytes(view.ToXml(false));
                        // A global stored view is saved with no user, and an empty or null
                        // description is sent as a single space.
                        var saveViewRequest = new SaveStoredViewRequest
                        {
                            User = storedView.IsGlobal ? null : user.Username,
                            Database = view.Database,
                            Cube = view.Cube,
                            Description = string.IsNullOrEmpty(storedView.DescriptionText) ? " " : storedView.DescriptionText,
                            Name = storedView.Name,
                            View = Convert.ToBase64String(viewByteArray),
                            RootId = RemoteServer.User.RootId,
                        };

                        try
                        {
                            await RemoteServer.FetchRequest(saveViewRequest);
                        }
                        catch (Exception e)
                        {
                            // A failed save is only logged, and the stored views list keeps the
                            // old view.
                            this.Log().Info(e.Message);
                            return;
                        }

                        // After a successful save, the same StoredView object receives the new
                        // view and is put back at its index, so the stored views detail is
                        // republished with the saved state.
                        Update(Detail.Identifier.StoredViews, detail =>
                        {
                            var list = detail.Value as IList<StoredView>;
                            var index = list.IndexOf(storedView);
                            storedView.View = view;
                            list[index] = storedView;
                            detail.Value = list;
                            return detail;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Creates the five details the pipeline starts with. The view detail is not among them and
        /// exists only once a view is published, which is why several readers check ContainsKey for
        /// it. Observers are registered only after the details exist.
        /// </summary>
        private void InitializeDetails()
        {
            Details = new Dictionary<Detail.Identifier, Detail>();
            Details.Add(Detail.Identifier.Database, new Detail("database"));
            Details.Add(Detail.Identifier.Cube, new Detail("cube"));
            Details.Add(Detail.Identifier.StoredViews, new Detail("storedViews"));
            Details.Add(Detail.Identifier.Dimensions, new Detail("dimensions"));
            Details.Add(Detail.Identifier.ZeroSupression, new Detail("zeroSupression"));

            AddObservers();
        }

        /// <summary>
        /// Registers one observer per concern, each keyed by the hash code of a label. The database
        /// and cube observers are async and await their loads before running UpdateContent; the
        /// others run synchronously.
        /// </summary>
        private void AddObservers()
        {
            DetailObservers = new Dictionary<Detail.Identifier, IDictionary<int, IList<Action<Detail?, Detail>>>>();

            Add("database".GetHashCode(),
               Detail.Identifier.Database, async (old, latest) =>
               {
                   // Only a finished detail whose value is a database name counts as a choice; a
                   // detail that is still loading, or that holds only the list of names, is
                   // ignored.
                   if (latest.State == State.Finished && latest.Value is string)
                   {
                       Database = (string)latest.Value;
                       // Cubes are loaded before UpdateContent so the view is rebuilt against the
                       // new database's cube detail.
                       await LoadCubesForDatabase();
                       UpdateContent();
                   }
               });

            // Runs only for a finished cube detail. Cube is assigned before the loads below
            // because both read Cube and Database. With no valid cube selection the cube is cleared
            // (the loaded cubes stay to choose from), and the loads publish empty finished details.
            Add("cubes".GetHashCode(),
              Detail.Identifier.Cube, async (old, latest) =>
              {
                  if (latest.State == State.Finished)
                  {
                      var databaseDetail = Details[Detail.Identifier.Database];
                      if (latest.Value is Cube selectedCube && databaseDetail.Value is string database)
                      {
                          Cube = selectedCube;
                          var cubeObjectList = latest.Values;
                          if (cubeObjectList != null)
                          {
                              var cubeList = cubeObjectList.ToList()
                                                          .ConvertAll(obj => (Cube)obj);
                              if (cubeList != null)
                              {
                                  Cubes = cubeList;
                              }
                          }
                          // Database is taken again from the database detail so the loads below
                          // read the database the chosen cube belongs to.
                          Database = database;
                      }
                      else
                      {
                          Cube = null;
                          Cubes = latest.Values?.Cast<Cube>().ToList() ?? new List<Cube>();
                      }
                      // Dimensions are awaited before stored views, and both before UpdateContent,
                      // which needs a finished dimensions detail to apply subsets to the view.
                      await LoadDiemnsionsForCube();
                      await LoadStoredViews();
                      UpdateContent();
                  }
              });

            // Registered for both the view and the stored views details, so it reruns when either
            // one changes. It names the stored view whose Guid equals the current view's Guid and
            // enables saving when their XML differs.
            Add("view_storedView".GetHashCode(),
               new List<Detail.Identifier> { Detail.Identifier.View, Detail.Identifier.StoredViews },
               (old, latest) =>
               {
                   if (latest.State == State.Finished
                       && Details.ContainsKey(Detail.Identifier.View)
                       && Details[Detail.Identifier.View].Value is UnifiedView view
                       && Details[Detail.Identifier.StoredViews].Value is IList<StoredView> storedViewsList)
                   {
                       var storedView = storedViewsList.FirstOrDefault(strdView => strdView.Guid.Equals(view.Guid));
                       SelectedStoredView = storedView?.Name ?? string.Empty;
                       // In this branch the flag is only ever set to true; equal XML leaves it
                       // unchanged, and only the else branch clears it.
                       if (storedView != null && !view.ToXml(false).Equals(storedView.View.ToXml(false)))
                       {
                           IsEnableUpdateStoredView = true;
                       }
                   }
                   else
                   {
                       // Any update that is not finished, such as SetView publishing its view in
                       // the Loading state, clears the selection and disables saving.
                       SelectedStoredView = string.Empty;
                       IsEnableUpdateStoredView = false;
                   }
               });


            // Runs on every zero suppression update, whatever its state; a value that is not a
            // bool skips the property but still rebuilds the view.
            Add("zeroSupression".GetHashCode(),
             Detail.Identifier.ZeroSupression, (old, latest) =>
             {
                 if (latest.Value is bool value)
                 {
                     ZeroSuppression = value;
                 }
                 UpdateContent();
             });

            Add("dimensions".GetHashCode(),
              Detail.Identifier.Dimensions, (old, latest) =>
              {
                  // A detail that is not finished, or whose value is not a DimensionSet, yields
                  // null, so both axis names fall back to empty strings.
                  var dimensionSet = latest.State == State.Finished ? latest.Value as DimensionSet : null;

                  // In sets built by CreateDimensionSet, subset ids are the index strings that
                  // also key DimensionDic, so the first column subset's id finds its dimension.
                  var column = dimensionSet?.SubsetGroup[AxisType.Column].FirstOrDefault();
                  if (column != null
                  && dimensionSet.DimensionDic[column.Id] is Dimension columnDim)
                  {
                      SelectedColumn = columnDim.Name;
                  }
                  else
                  {
                      SelectedColumn = string.Empty;
                  }

                  var row = dimensionSet?.SubsetGroup[AxisType.Row].FirstOrDefault();
                  if (row != null
                  && dimensionSet.DimensionDic[row.Id] is Dimension rowDim)
                  {
                      SelectedRow = rowDim.Name;
                  }
                  else
                  {
                      SelectedRow = string.Empty;
                  }
                  UpdateContent();
              });

            // Only copies a view value into View. It does not call UpdateContent, so UpdateContent
            // publishing the view detail does not loop back into itself.
            Add("view".GetHashCode(),
             Detail.Identifier.View, (old, latest) =>
             {
                 if (latest.Value is UnifiedView unifiedView)
                 {
                     View = unifiedView;
                 }
             });

        }

        /// <summary>
        /// Assigned only by the constructors.
        /// </summary>
        public IRemoteServer RemoteServer
        {
            get => remoteServer;
            private set
            {
                if (!Equals(remoteServer, value))
                {
                    remoteServer = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string SelectedStoredView
        {
            get => selectedStoredView;
            set
            {
                if (!string.Equals(selectedStoredView, value, StringComparison.Ordinal))
                {
                    selectedStoredView = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string SelectedColumn
        {
            get => selectedColumn;
            set
            {
                if (!string.Equals(selectedColumn, value, StringComparison.Ordinal))
                {
                    selectedColumn = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string SelectedRow
        {
            get => selectedRow;
            set
            {
                if (!string.Equals(selectedRow, value, StringComparison.Ordinal))
                {
                    selectedRow = value;
                    RaisePropertyChanged();
                }
            }
        }

        public UnifiedView View
        {
            get => currentView;
            private set
            {
                if (!Equals(currentView, value))
                {
                    currentView = value;
                    RaisePropertyChanged();
                }
            }
        }

        public IList<string> Databases
        {
            get => databases;
            private set
            {
                if (!Equals(databases, value))
                {
                    databases = value;
                    RaisePropertyChanged();
                }
            }
        }

        public IList<Cube> Cubes
        {
            get => cubes;
            private set
            {
                if (!Equals(cubes, value))
                {
                    cubes = value;
                    RaisePropertyChanged();
                }
            }
        }

        public IList<Dimension> DimensionList
        {
            get => dimensionList;
            private set
            {
                if (!Equals(dimensionList, value))
                {
                    dimensionList = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set by the view and stored view observer when the current view's XML differs from the
        /// matching stored view.
        /// </summary>
        public bool IsEnableUpdateStoredView
        {
            get => isEnableUpdateStoredView;
            private set
            {
                if (isEnableUpdateStoredView != value)
                {
                    isEnableUpdateStoredView = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Marks all four dependent details as Loading, fetches the database names and stores them
        /// as the database detail's values. A failed fetch is logged, and the method returns with
        /// those details still Loading.
        /// </summary>
        public async Task LoadDatabases()
        {
            UpdateDetailStateToLoad(Detail.Identifier.Database);
            try
            {
                // The rest runs on the captured context: the detail observers it starts change the
                // view that the cube and dimension loads change on the main thread.
                DatabaseList databaseList = await RemoteServer.FetchRequest(new RetrieveDatabases());
                Databases = databaseList?.Databases;
            }
            catch (Exception e)
            {
                this.Log().Info(e.Message);
                return;
            }

            // This supplies only the choices; the database observer waits for a finished detail
            // whose value is a single database name.
            Update(Detail.Identifier.Database, detail =>
            {
                var list = new List<object>(Databases?.ToList());
                detail.Update(list, null);
                return detail;
            });
        }


        /// <summary>
        /// Marks cube, stored views and dimensions as Loading, then either replays the cached cube
        /// detail for Database or fetches the cubes. Database must already be set; the database
        /// observer assigns it before calling.
        /// </summary>
        private async Task LoadCubesForDatabase()
        {
            UpdateDetailStateToLoad(Detail.Identifier.Cube);

            if (cubeCache.ContainsKey(Database))
            {
                Update(cubeCache[Database], Detail.Identifier.Cube);
            }
            else
            {
                var retrieveCubesRequest = new RetrieveCubes
                {
                    Database = Database,
                };

                CubeList cubeList = null;
                try
                {
                    cubeList = await RemoteServer.FetchRequest(retrieveCubesRequest);
                }
                catch (Exception e)
                {
                    this.Log().Info(e.Message);
                    // On failure a blank loading detail replaces the cube detail, so the cube
                    // observer, which needs Finished, does not go on to load dimensions or stored
                    // views.
                    Update(new Detail(string.Empty, State.Loading), Detail.Identifier.Cube);
                    return;
                }

                Cubes = cubeList?.Cubes;
                // The cubes become the detail's values and the detail is marked Finished, which is
                // the state the cube observer acts on.
                Update(Detail.Identifier.Cube, detail =>
               {
                   detail.Update(cubeList == null ? null : new List<object>(cubeList?.Cubes), null);
                   detail.State = State.Finished;
                   return detail;
               });
                // The cached entry is the Details entry itself, taken after the update.
                cubeCache[Database] = Details[Detail.Identifier.Cube];
            }
            this.Log().Info("cube detail is set");
        }

        /// <summary>
        /// With no database or cube it publishes an empty finished detail at once. With no
        /// ZalvonixUser, or when the fetch fails, it returns and the detail stays Loading.
        /// </summary>
        private async Task LoadStoredViews()
        {
            UpdateDetailStateToLoad(Detail.Identifier.StoredViews);
            if (string.IsNullOrEmpty(Database) || string.IsNullOrEmpty(Cube?.Name))
            {
                var detail = new Detail("storedViews", State.Finished);
                Update(detail, Detail.Identifier.StoredViews);
                return;
            }

            if (storedViewCache.ContainsKey(Database) && storedViewCache[Database].ContainsKey(Cube.Name))
            {
                Update(storedViewCache[Database][Cube.Name], Detail.Identifier.StoredViews);
                return;
            }

            var user = RemoteServer.User as ZalvonixUser;
            if (user == null)
            {
                return;
            }

            var retrieveStoredViewsRequest = new RetrieveStoredViews
            {
                Database = Database,
                Cube = Cube.Name,
                User = user.Username,
            };

            StoredViewList storedViewList = null;
            try
            {
                storedViewList = await RemoteServer.FetchRequest(retrieveStoredViewsRequest);
            }
            catch (Exception e)
            {
                this.Log().Info(e.Message);
                return;
            }

            // Database or Cube can change while the request is awaited. A response for cube A that
            // arrives after switching to cube B is dropped and not cached, so only the current
            // selection's list is shown.
            if (Database.Equals(retrieveStoredViewsRequest.Database) && (Cube?.Name.Equals(retrieveStoredViewsRequest.Cube) ?? false))
            {
                var detail = new Detail(
                    "storedViews",
                    State.Finished,
                    storedViewList?.StoredViews);
                Update(detail, Detail.Identifier.StoredViews);
                AddStoredViewsToCache(Database, Cube.Name, detail);
            }
        }

        /// <summary>
        /// Loads the current cube's dimensions and publishes them as a finished DimensionSet. The
        /// cache checked here is filled by UpdateContent, not by this method. A failed fetch is
        /// logged and leaves the detail Loading.
        /// </summary>
        private async Task LoadDiemnsionsForCube()
        {
            UpdateDetailStateToLoad(Detail.Identifier.Dimensions);
            if (string.IsNullOrEmpty(Database) || string.IsNullOrEmpty(Cube?.Name))
            {
                var detail = new Detail("dimensions", State.Finished);
                Update(detail, Detail.Identifier.Dimensions);
                return;
            }

            if (dimensionCache.ContainsKey(Database) && dimensionCache[Database].ContainsKey(Cube.Name))
            {
                Update(dimensionCache[Database][Cube.Name], Detail.Identifier.Dimensions);
                return;
            }

            var retrieveCubeRequest = new RetrieveCube()
            {
                Database = Database,
                Cube = Cube.Name
            };

            DimensionList dimensionList;
            try
            {
                dimensionList = await RemoteServer.FetchRequest(retrieveCubeRequest);
            }
            catch (Exception e)
            {
                this.Log().Info(e.Message);
                return;
            }

            DimensionList = dimensionList?.Dimensions;
            // While the selection is still the opened view's own cube, the view's subsets are
            // mapped onto the dimensions; otherwise a set is built from the dimension list alone.
            // A null response gives a finished detail with no value.
            var dimensionSet = dimensionList != null
                ? LoadOriginalDimensions(dimensionList?.Dimensions) ?? new DimensionSet(dimensionList?.Dimensions)
                : null;
            var finishedDetail = new Detail("dimensions", State.Finished, dimensionSet);
            Update(finishedDetail, Detail.Identifier.Dimensions);
        }

        /// <summary>
        /// Returns null unless the editor was opened with a view, so initialCube is set, and the
        /// selected database and cube are the ones that view names. For example, a view saved on
        /// cube Sales keeps its layout while Sales stays selected; after switching to Budget this
        /// returns null and the caller builds a plain set.
        /// </summary>
        private DimensionSet LoadOriginalDimensions(IList<Dimension> dimensionsList)
        {
            UnifiedView view = null;
            if (initialCube != null && Details.ContainsKey(Detail.Identifier.View))
            {
                view = Details[Detail.Identifier.View].Value as UnifiedView;
                if (view != null)
                {
                    var database = Details[Detail.Identifier.Database].Value as string;
                    if (database != null)
                    {
                        var cube = Details[Detail.Identifier.Cube].Value as Cube;
                        if (cube != null)
                        {
                            if (initialCube.Name.Equals(cube.Name)
                            && view.Database.Equals(database)
                            && view.Cube.Equals(cube.Name))
                            {
                                return CreateDimensionSet(view, dimensionsList);
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Gives each dimension the string of its index as id ("0", "1" and so on) and places it on
        /// one axis: header if the view's headers hold a subset with that id, else column, else
        /// row, else a default header subset. With three dimensions, column subset 0 and row subset
        /// 1, dimension 2 gets the default header subset.
        /// </summary>
        private DimensionSet CreateDimensionSet(UnifiedView view, IList<Dimension> dimensionsList)
        {
            var dimensionSet = new DimensionSet();
            for (var i = 0; i < dimensionsList.Count; i++)
            {
                var id = i.ToString();
                dimensionSet.DimensionDic.Add(i.ToString(), dimensionsList[i]);

                // A header subset with a rule filters on all the rule's elements. Without a rule,
                // a subset definition with basics filters on its first basic element alone;
                // otherwise no filter path is recorded.
                var subset = view.Headers.GetSubset(id);
                if (subset != null)
                {
                    dimensionSet.SubsetGroup[AxisType.Header].Add(subset);
                    dimensionSet.SubsetDefs.Add(id, view.SubsetDefForId(id));
                    var rule = subset.Rule;
                    if (rule != null)
                    {
                        var elementList = rule.GetElements();
                        var elementSet = new HashSet<string>(elementList);
                        dimensionSet.FilterPaths[id] = elementSet;
                    }
                    else if (view.SubsetDefForId(id)?.HasBasics() ?? false)
                    {
                        var subsetDef = view.SubsetDefForId(id);
                        var filterPath = subsetDef.GetBasicFirstElement(View.PathMode);
                        var filterPaths = new HashSet<string>
                        {
                          filterPath
                        };
                        dimensionSet.FilterPaths[id] = filterPaths;
                    }
                }
                else
                {
                    var columns = view.Columns.GetSubset(id);
                    if (columns != null)
                    {
                        dimensionSet.SubsetGroup[AxisType.Column].Add(columns);
                        dimensionSet.SubsetDefs.Add(id, view.SubsetDefForId(id));

                        var subsetDef = view.SubsetDefForId(id);
                        var structurals = subsetDef.GetAllStructurals();
                        var structuralSet = new HashSet<string>();

                        // Keeps only the first part of each parsed structural filter and skips
                        // empty ones; the set drops duplicates.
                        foreach (var structural in structurals)
                        {
                            var parts = ViewCommon.ParseStructuralFilter(structural);
                            if (!string.IsNullOrEmpty(parts[0]))
                            {
                                structuralSet.Add(parts[0]);
                            }
                        }

                        dimensionSet.FilterPaths[id] = structuralSet;
                    }
                    else
                    {
                        var rows = view.Rows.GetSubset(id);
                        if (rows != null)
                        {                            
                            dimensionSet.SubsetGroup[AxisType.Row].Add(rows);
                            dimensionSet.SubsetDefs.Add(id, view.SubsetDefForId(id));

                            var subsetDef = view.SubsetDefForId(id);
                            var structurals = subsetDef.GetAllStructurals();
                            var structuralSet = new HashSet<string>();

                            foreach (var structural in structurals)
                            {
                                var parts = ViewCommon.ParseStructuralFilter(structural);
                                if (!string.IsNullOrEmpty(parts[0]))
                                {
                                    structuralSet.Add(parts[0]);
                                }
                            }
                            dimensionSet.FilterPaths[id] = structuralSet;
                        }
                        else
                        {
                            // A dimension on no axis of the view gets a header subset and a
                            // definition whose sorting is the header sorting filter for the view's
                            // path mode. No filter path is recorded for it.
                            var defaultSubset = new Subset(i.ToString(), false, null);
                            dimensionSet.SubsetGroup[AxisType.Header].Add(defaultSubset);

                            var subsetDef = new SubsetDef(i.ToString(), i, false);
                            subsetDef.Sorting = ViewCommon.SortingFilter(view.PathMode, SortingFilterType.HeaderSortingFilter);
                            dimensionSet.SubsetDefs.Add(i.ToString(), subsetDef);
                        }
                    }
                }
            }

            return dimensionSet;
        }

        /// <summary>
        /// Marks a detail and the details that depend on it as Loading. Database resets cube,
        /// stored views and dimensions too; cube resets stored views and dimensions; the last two
        /// reset only themselves. Any other identifier, such as View or ZeroSupression, changes
        /// nothing.
        /// </summary>
        private void UpdateDetailStateToLoad(Detail.Identifier identifier)
        {
            int option = 0;

            // Identifiers are matched by comparing their HashCode values.
            if (identifier.HashCode == Detail.Identifier.Database.HashCode)
            {
                option = 1;
            }
            else if (identifier.HashCode == Detail.Identifier.Cube.HashCode)
            {
                option = 2;
            }
            else if (identifier.HashCode == Detail.Identifier.StoredViews.HashCode)
            {
                option = 3;
            }
            else if (identifier.HashCode == Detail.Identifier.Dimensions.HashCode)
            {
                option = 4;
            }

            switch (option)
            {
                case 1:                   
                    Update(Detail.Identifier.Database, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    Update(Detail.Identifier.Cube, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    Update(Detail.Identifier.StoredViews, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    Update(Detail.Identifier.Dimensions, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    break;
                case 2:
                    Update(Detail.Identifier.Cube, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    Update(Detail.Identifier.StoredViews, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    Update(Detail.Identifier.Dimensions, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    break;
                case 3:
                    Update(Detail.Identifier.StoredViews, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    break;
                case 4:
                    Update(Detail.Identifier.Dimensions, detail =>
                    {
                        detail.State = State.Loading;
                        return detail;
                    });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Takes the view detail's view, or a new one from CreateView, then writes the name and
        /// zero suppression. It stops as soon as the database, cube or dimensions detail is not
        /// finished. Name and zero suppression are written onto the view object even when it stops
        /// early, but only a full pass publishes a finished view detail.
        /// </summary>
        private void UpdateContent()
        {
            Detail detail = new Detail(string.Empty, State.Loading);
            
            View = Details.ContainsKey(Detail.Identifier.View) 
                   ? (Details[Detail.Identifier.View].Value as UnifiedView) ?? CreateView()
                   : CreateView();
            var view = View;
            if (view != null)
            {
                view.Name = Name;
                if (Details.TryGetValue(Detail.Identifier.ZeroSupression, out detail))
                {
                    if (detail.Value is bool val)
                    {
                        view.ZeroSuppression = val ? 1 : 0;
                    }
                }
                if (Details.TryGetValue(Detail.Identifier.Database, out detail)
                    && detail.State == State.Finished
                    && detail.Value is string database)
                {
                    view.Database = database;
                }
                else
                {
                    return;
                }
                if (Details.TryGetValue(Detail.Identifier.Cube, out detail)
                   && detail.State == State.Finished
                   && detail.Value is Cube cube)
                {
                    // Caches the cube detail under Database on every pass that reaches this point,
                    // not only after a fetch.
                    cubeCache[Database] = Details[Detail.Identifier.Cube];
                    view.Cube = cube.Name;
                }
                else
                {
                    return;
                }
                if (Details.TryGetValue(Detail.Identifier.Dimensions, out detail)
                    && detail.State == State.Finished
                    && detail.Value is DimensionSet dimensionSet)
                {
                    // The dimension set is cached only here, after it has been applied.
                    // UpdateView's result replaces the working view before it is published as
                    // Finished.
                    AddDimensionsetToCache(Database, Cube.Name, detail);
                    view = dimensionSet.UpdateView(view);                    
                    Update(new Detail(string.Empty, State.Finished, view), Detail.Identifier.View);
                }
                else
                {

                    return;
                }
            }
        }

        /// <summary>
        /// Replaces any earlier entry for the cube, and creates the inner map the first time a
        /// database is seen.
        /// </summary>
        private void AddDimensionsetToCache(string databaseName, string cubeName, Detail detail)
        {
            if (dimensionCache.ContainsKey(databaseName))
            {
                dimensionCache[databaseName][cubeName] = detail;
            }
            else
            {
                var cubeDetails = new Dictionary<string, Detail>();
                cubeDetails.Add(cubeName, detail);
                dimensionCache[databaseName] = cubeDetails;
            }
        }

        /// <summary>
        /// Same two-level layout as the dimension cache, keyed by database and then by cube name.
        /// </summary>
        private void AddStoredViewsToCache(string databaseName, string cubeName, Detail detail)
        {
            if (storedViewCache.ContainsKey(databaseName))
            {
                storedViewCache[databaseName][cubeName] = detail;
            }
            else
            {
                var cubeDetails = new Dictionary<string, Detail>();
                cubeDetails.Add(cubeName, detail);
                storedViewCache[databaseName] = cubeDetails;
            }
        }

        /// <summary>
        /// Returns null when the database or cube is missing, which makes UpdateContent do nothing;
        /// otherwise a view with only the database and cube set.
        /// </summary>
        private UnifiedView CreateView()
        {
            if (string.IsNullOrEmpty(Database) || Cube == null)
            {
                return null;
            }
            else
            {
                var unifiedView = new UnifiedView();
                unifiedView.Database = Database;
                unifiedView.Cube = Cube.Name;
                return unifiedView;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this without
        /// arguments.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
