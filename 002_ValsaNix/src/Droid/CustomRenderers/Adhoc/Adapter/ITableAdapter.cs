/*
 * Defines the data source for the native Android table: row and column counts, column widths and
 * row heights, frozen row and column counts, blank-header masks and decorations. It also builds a
 * view for each cell from its row and column, and registers data-set observers.
 */
using System.Collections.Generic;
using Android.Database;
using Android.Views;
using ValsaNix.ViewModels.Adhoc;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.Adapter
{
    public interface ITableAdapter
    {
        int RowCount { get; }

        int ColumnCount { get; }

        IList<double> ColumnWidths { get; set; }

        IList<double> RowHeights { get; set; }

        IList<IList<bool>> BlankRowHeaders { get; set; }

        IList<IList<bool>> BlankColumnHeaders { get; set; }

        int FrozenColumns { get; set; }

        int FrozenRows { get; set; }

        IList<GridViewDecoration> Decorations { get; set; }

        string GetItemViewType(int row, int column);

        bool IsViewFixed(IndexPath indexPath);

        /// <summary>
        /// The convertView argument allows a view returned by an earlier call to be passed back in
        /// for reuse.
        /// </summary>
        global::Android.Views.View GetView(int row, int column, global::Android.Views.View convertView, ViewGroup parent);

        /// <summary>
        /// DataSetObserver is Android's channel for reporting that adapter data changed. Observers
        /// registered here should later be removed through UnregisterDataSetObserver.
        /// </summary>
        void RegisterDataSetObserver(DataSetObserver observer);

        void UnregisterDataSetObserver(DataSetObserver observer);
    }
}
