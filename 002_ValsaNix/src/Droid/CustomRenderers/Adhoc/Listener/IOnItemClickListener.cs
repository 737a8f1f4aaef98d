/*
 * Callback that receives the TableFixHeaders table, the cell's view, and that cell's row and
 * column indices.
 */
namespace ValsaNix.Droid.CustomRenderers.Adhoc.Listener
{
    using Android.Views;

    using View;

    public interface IOnItemClickListener 
    {
        void OnItemClick(TableFixHeaders parent, View view, int row, int column);
    }
}
