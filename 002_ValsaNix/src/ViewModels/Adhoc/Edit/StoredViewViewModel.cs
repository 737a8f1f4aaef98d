using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VelreBex.Resx;
using VelreBex.UnifiedView;
using ValsaNix.Extensions;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using Splat;
using Xamarin.Forms;
using StoredView = VelreBex.UnifiedView.Model.StoredView;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// ViewModel for choosing a stored view of the selected cube as the template of the edited
    /// view.
    /// </summary>
    public class StoredViewViewModel : INavigationModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The edit viewmodel.
        /// </summary>
        private readonly EditViewModel editViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="StoredViewViewModel"/> class.
        /// </summary>
        /// <param name="editViewModel">The edit viewmodel.</param>
        public StoredViewViewModel(EditViewModel editViewModel)
        {
            this.editViewModel = editViewModel;
            this.UpdateCells();
        }

        /// <summary>
        /// Property change event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title => AppResources.StoredView_PageTitle;

        /// <summary>
        /// Gets or sets the sections: the private stored views, then the global ones.
        /// </summary>
        public IList<ITableSectionModel> Sections { get; set; }

        /// <summary>
        /// Gets the navigation behavior.
        /// </summary>
        public NavigationType NavigationType => NavigationType.Stack;

        /// <summary>
        /// Builds one check mark cell per stored view; the stored view of the edited view is
        /// ticked.
        /// </summary>
        private void UpdateCells()
        {
            var storedViews = this.editViewModel.Details.TryGetValue(Detail.Identifier.StoredViews, out var storedViewsDetail)
                ? storedViewsDetail.Value as IList<StoredView>
                : null;
            var currentView = this.editViewModel.Details.TryGetValue(Detail.Identifier.View, out var viewDetail)
                ? viewDetail.Value as UnifiedView
                : null;

            var cellModels = new List<CheckMarkCellModel>();
            var sections = new List<ITableSectionModel>();
            foreach (var isGlobal in new[] { false, true })
            {
                var cells = storedViews.Safe()
                                       .Where(storedView => storedView.IsGlobal == isGlobal)
                                       .Select(storedView => CreateCellModel(storedView, currentView, cellModels))
                                       .ToList();
                if (cells.Any())
                {
                    cellModels.AddRange(cells);
                    sections.Add(new TableSectionModel
                    {
                        Title = isGlobal ? AppResources.StoredView_SectionTitle_Global : AppResources.StoredView_SectionTitle_Private,
                        Cells = cells.Cast<ITableCellModel>().ToList()
                    });
                }
            }

            this.Sections = sections;
        }

        /// <summary>
        /// A tap makes the stored view the edited view, ticks its cell and goes back.
        /// </summary>
        private CheckMarkCellModel CreateCellModel(StoredView storedView, UnifiedView currentView, IList<CheckMarkCellModel> cellModels)
        {
            return new CheckMarkCellModel
            {
                Text = storedView.Name,
                IsSelected = currentView != null && storedView.Guid == currentView.Guid,
                Tapped = new Command(cellModel =>
                {
                    var view = storedView.View;
                    if (view == null)
                    {
                        return;
                    }

                    this.editViewModel.SetView(view);
                    foreach (var model in cellModels)
                    {
                        model.IsSelected = model == cellModel;
                    }

                    Locator.Current.GetService<INavigationService>()?.NavigateBackFrom(this);
                }),
            };
        }
    }
}
