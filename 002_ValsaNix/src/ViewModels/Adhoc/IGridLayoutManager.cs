/*
 * Gives the grid's visible rectangle and the frame of the cell at an index path.
 */
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Adhoc
{
    public interface IGridLayoutManager
    {
        Rectangle VisibleRect { get; }
        Rectangle GetRectFor(IndexPath indexPath);
    }
}
