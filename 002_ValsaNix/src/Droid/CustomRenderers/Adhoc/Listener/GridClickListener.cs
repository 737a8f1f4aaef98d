/*
 * Forwards a tap on a table cell to the grid view's SelectedCommand, passing the cell model found
 * at that row and column.
 */
using System.Linq;
using Android.Views;
using ValsaNix.Droid.CustomRenderers.Adhoc.View;
using ValsaNix.Views.AdHoc;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.Listener
{

    public class GridClickListener : IOnItemClickListener
    {
        private readonly GridView gridView;

        public GridClickListener(GridView gridView)
        {
            this.gridView = gridView;
        }

        public void OnItemClick(TableFixHeaders parent, global::Android.Views.View view, int row, int column)
        {
            var item = gridView.Source?.ElementAtOrDefault(row)?.ElementAtOrDefault(column);

            // A tap outside the bounds of Source, or on a null entry, executes nothing.
            if (item != null)
            {
                gridView.SelectedCommand?.Execute(item);
            }
        }
    }
}
