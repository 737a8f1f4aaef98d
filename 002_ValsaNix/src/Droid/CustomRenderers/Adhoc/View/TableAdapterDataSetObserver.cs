/*
 * Marks the table for relayout and requests a layout pass whenever the adapter reports changed
 * data. Invalidation is ignored.
 */
using Android.Database;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.View
{
    public class TableAdapterDataSetObserver : DataSetObserver
    {
        private readonly TableFixHeaders table;

        public TableAdapterDataSetObserver(TableFixHeaders table)
        {
            this.table = table;
        }

        public override void OnChanged()
        {
            table.NeedsRelayout = true;
            table.RequestLayout();
        }

        public override void OnInvalidated()
        {
        }
    }
}
