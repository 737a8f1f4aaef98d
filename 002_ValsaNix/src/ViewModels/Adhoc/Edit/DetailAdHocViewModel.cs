/*
 * Builds the one-section table of check-mark cells that lists either the databases or the cubes
 * held by the edit view model, chosen by the detail type given at construction. The constructor
 * fills Sections at once, so the list shows the edit view model's contents at that moment. Tapping
 * a cell writes the chosen value back through the edit view model's Update call, marks that detail
 * finished, moves the check mark to the tapped cell and asks the navigation service to go back
 * from this page.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using VelreBex.Resx;
using VelreBex.UnifiedView.Model;
using ValsaNix.Extensions;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// ViewModel for showing databases or cubes.
    /// </summary>
    public class DetailAdHocViewModel : INavigationModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The edit viewmodel.
        /// </summary>
        private readonly EditViewModel editViewModel;

        /// <summary>
        /// The detail data type.
        /// </summary>
        private readonly DetailType detailType;

        /// <summary>
        /// Initializes a new instance of the <see cref="DetailAdHocViewModel"/> class.
        /// </summary>
        /// <param name="editViewModel">The edit viewmodel.</param>
        /// <param name="detailType">The detail data type.</param>
        public DetailAdHocViewModel(EditViewModel editViewModel, DetailType detailType)
        {
            // Both fields must be set before UpdateCells runs, because the cell builders and their
            // tap commands read editViewModel.
            this.editViewModel = editViewModel;
            this.detailType = detailType;
            this.UpdateCells(detailType);
        }

        /// <summary>
        /// Property change event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get
            {
                // The title depends only on the detail type; any type other than Database or Cube
                // gives an empty title.
                switch (this.detailType)
                {
                    case DetailType.Database: return AppResources.DetailAdHoc_PageTitle_Database;
                    case DetailType.Cube: return AppResources.DetailAdHoc_PageTitle_Cube;
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets the sections.
        /// </summary>
        public IList<ITableSectionModel> Sections { get; set; }

        /// <summary>
        /// Gets the navigation behavior.
        /// </summary>
        public NavigationType NavigationType => NavigationType.Stack;

        /// <summary>
        /// Update cells.
        /// </summary>
        /// <param name="type">The detail data type.</param>
        private void UpdateCells(DetailType type)
        {
            var sectionsToShow = new List<ITableSectionModel>();
            var cellModels = new List<ITableCellModel>();
            switch (type)
            {
                case DetailType.Database:
                    // With no databases the method returns before Sections is assigned, so after
                    // construction Sections stays null rather than holding an empty section.
                    if (!this.editViewModel.Databases.Safe().Any())
                    {
                        return;
                    }

                    // Each database name becomes one cell, checked only when it equals the edit
                    // view model's current Database.
                    cellModels.AddRange(this.editViewModel.Databases.ForEach(dbName => new CheckMarkCellModel
                    {
                        Text = dbName,
                        IsSelected = dbName.Equals(this.editViewModel.Database) ? true : false,
                        Tapped = new Command(cellModel =>
                        {
                            var selectedCellModel = cellModel as CheckMarkCellModel;
                            // The update callback gets the stored database detail, sets its value
                            // to the tapped name and marks it finished before handing it back.
                            this.editViewModel.Update(Detail.Identifier.Database, detail =>
                            {
                                detail.Value = selectedCellModel.Text;
                                detail.State = State.Finished;
                                return detail;
                            });

                            // cellModels is captured by this command, so a tap walks the full list
                            // built here and leaves exactly the tapped cell checked.
                            cellModels.ForEach(model =>
                            {
                                if (cellModel == model)
                                {
                                    selectedCellModel.IsSelected = true;
                                }
                                else
                                {
                                    (model as CheckMarkCellModel).IsSelected = false;
                                }
                            });

                            // If no navigation service is registered the page stays open, but the
                            // selection has already been recorded.
                            Locator.Current.GetService<INavigationService>()?.NavigateBackFrom(this);
                        }),
                    }));
                    break;
                case DetailType.Cube:
                    if (!this.editViewModel.Cubes.Safe().Any())
                    {
                        return;
                    }

                    // Each cube cell keeps the cube's Id as a string in SubsetID so a tap can find
                    // the cube by id; when no Cube is set, Cube?.Name is null and no cell starts
                    // checked.
                    cellModels.AddRange(this.editViewModel.Cubes.ForEach(cube => new CheckMarkCellModel
                    {
                        Text = cube.Name,
                        IsSelected = cube.Name.Equals(this.editViewModel.Cube?.Name) ? true : false,
                        SubsetID = cube.Id.ToString(),
                        Tapped = new Command(cellModel =>
                        {
                           var selectedCellModel = cellModel as CheckMarkCellModel;

                           this.editViewModel.Update(Detail.Identifier.Cube, detail =>
                           {
                               // The cube detail's values are searched by name, and First throws
                               // if no cube in that detail has the tapped name.
                               var selectedCube = detail.Values.Where(obj => (obj as Cube).Name.Equals(selectedCellModel.Text)).First();
                               detail.Value = selectedCube;
                               detail.State = State.Finished;
                               return detail;
                           });

                           // The current Cube is then set by id, not by name: a cube whose Id is 7
                           // matches a cell whose SubsetID is "7".
                           this.editViewModel.Cube = this.editViewModel.Cubes.Where(cub => cub.Id.ToString().Equals(selectedCellModel.SubsetID)).First();

                           cellModels.ForEach(model =>
                            {
                                if (cellModel == model)
                                {
                                    selectedCellModel.IsSelected = true;
                                }
                                else
                                {
                                    (model as CheckMarkCellModel).IsSelected = false;
                                }
                            });

                            Locator.Current.GetService<INavigationService>()?.NavigateBackFrom(this);
                        }),
                    }));
                    break;
                default:
                    break;
            }

            // Every path that reaches here adds exactly one section; an unknown detail type gives
            // one section with no cells.
            sectionsToShow.Add(new TableSectionModel { Cells = cellModels });
            this.Sections = sectionsToShow;
        }
    }
}
