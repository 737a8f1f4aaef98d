/*
 * Measures a view cell's content size and a plain view's size.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.AdHoc
{
    public interface ICellSizeHandler
    {
        Size GetContentSize(ViewCell cell);
        Size GetViewSize(View view);
    }
}
