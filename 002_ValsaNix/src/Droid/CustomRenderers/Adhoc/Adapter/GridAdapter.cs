using System.Collections.Generic;
using System.Linq;
using Android.Database;
using Android.Views;
using ValsaNix.Models.AdHoc;
using ValsaNix.ViewModels.Adhoc;
using ValsaNix.Views.AdHoc;
using Xamarin.Forms;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.Adapter
{
    public class GridAdapter : ITableAdapter, Splat.IEnableLogger
    {
        public IList<double> ColumnWidths { get; set; } = new List<double>();
        public IList<double> RowHeights { get; set; } = new List<double>();

        private IList<IList<IGridCellModel>> data;

        private readonly DataSetObservable dataSetObservable = new DataSetObservable();
        private readonly GridView gridView;

        public GridAdapter(GridView gridView)
        {
            data = gridView.Source;
            this.gridView = gridView;
        }

        public IList<IList<IGridCellModel>> Data
        {
            get => data;
            set
            {
                data = value;
                // Observers such as TableAdapterDataSetObserver relayout the table on change, so
                // assign this last, after sizes and decorations are set.
                dataSetObservable.NotifyChanged();
            }
        }

        public IList<IList<bool>> BlankRowHeaders { get; set; }

        public IList<IList<bool>> BlankColumnHeaders { get; set; }

        public int FrozenColumns { get; set; }

        public int FrozenRows { get; set; }

        /// <summary>
        /// Column count is taken from the first row only, so rows are expected to share its length;
        /// an empty or null Data gives zero.
        /// </summary>
        public int ColumnCount => Data?.FirstOrDefault()?.Count() ?? 0;

        public int RowCount => Data?.Count() ?? 0;

        public IList<GridViewDecoration> Decorations { get; set; }

        /// <summary>
        /// Determines whether this instance is view fixed the specified indexPath.
        /// </summary>
        /// <returns><c>true</c> if this instance is view fixed the specified indexPath; otherwise, <c>false</c>.</returns>
        /// <param name="indexPath">Index path.</param>
        public bool IsViewFixed(IndexPath indexPath)
        {
            var element = Data?.ElementAtOrDefault(indexPath.Row)?.ElementAtOrDefault(indexPath.Column);

            return element is GridHeaderCellModel || element is GridEmptyCellModel;
        }

        #region ITableAdapter

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <returns>The view.</returns>
        /// <param name="row">Row.</param>
        /// <param name="column">Column.</param>
        /// <param name="convertView">Convert view.</param>
        /// <param name="parent">Parent.</param>

        public global::Android.Views.View GetView(int row, int column, global::Android.Views.View convertView, ViewGroup parent)
        {
            // An out-of-range or null cell is drawn as an empty cell rather than failing.
            var cell = Data?.ElementAtOrDefault(row)?.ElementAtOrDefault(column) ?? new GridEmptyCellModel();

            // A recycled view is reused only when it is a GridCellViewHolder; anything else is
            // replaced with a new holder.
            var view = convertView as GridCellViewHolder ?? new GridCellViewHolder(parent.Context);

            view.UpdateContent(gridView.DataTemplate, cell, gridView);

            return view;
        }

        /// <summary>
        /// Registers the data set observer.
        /// </summary>
        /// <param name="observer">Observer.</param>


        public void RegisterDataSetObserver(DataSetObserver observer)
        {
            dataSetObservable.RegisterObserver(observer);
        }

        /// <summary>
        /// Unregisters the data set observer.
        /// </summary>
        /// <param name="observer">Observer.</param>

        public void UnregisterDataSetObserver(DataSetObserver observer)
        {
            dataSetObservable.UnregisterObserver(observer);
        }


        /// <summary>
        /// Reuse the view types.
        /// </summary>
        /// <param name="row">Row.</param>
        /// <param name="column">Column.</param>

        string ITableAdapter.GetItemViewType(int row, int column)
        {
            // A missing cell is typed as an empty cell, matching how GetView draws it.
            return (Data?.ElementAtOrDefault(row)?.ElementAtOrDefault(column)?.GetType() ?? typeof(GridEmptyCellModel)).ToString();
        }

        #endregion
    }
}
