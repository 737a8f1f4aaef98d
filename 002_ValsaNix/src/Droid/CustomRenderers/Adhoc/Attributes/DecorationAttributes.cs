/*
 * Gives a decoration view its frame from the decoration's own CalculateFrame against the layout
 * manager; the scroll offset argument is ignored.
 */
using Android.Views;
using ValsaNix.ViewModels.Adhoc;
using Xamarin.Forms;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.Attributes
{
    public class DecorationAttributes : ITableAttributes
    {
        public global::Android.Views.View View { get; set; }

        public GridViewDecoration Decoration { get; set; }

        public Rectangle GetRectForOffset(Point offset, IGridLayoutManager layoutManager)
        {
            return Decoration.CalculateFrame(layoutManager);
        }
    }
}
