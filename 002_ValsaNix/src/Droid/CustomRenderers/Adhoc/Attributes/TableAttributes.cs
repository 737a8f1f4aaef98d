/*
 * Positions an ordinary scrolling cell by subtracting the content offset on both axes from its
 * table rectangle, turning it into view coordinates.
 */
using Android.Views;
using ValsaNix.ViewModels.Adhoc;
using Xamarin.Forms;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.Attributes
{
    public class TableAttributes : ITableAttributes
    {
        public global::Android.Views.View View { get; set; }

        public Rectangle Rect { get; set; }

        public Rectangle GetRectForOffset(Point offset, IGridLayoutManager layoutManager)
        {
            return new Rectangle(new Point(Rect.X - offset.X, Rect.Y - offset.Y), Rect.Size);
        }
    }
}
