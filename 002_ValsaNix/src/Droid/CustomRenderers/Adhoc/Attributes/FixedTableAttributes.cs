/*
 * Positions a frozen header cell that moves only along Axis: Rect (300, 10), offset (120, 50) and
 * Horizontal give (180, 10), while None never moves.
 */
using Android.Views;
using ValsaNix.ViewModels.Adhoc;
using Xamarin.Forms;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.Attributes
{
    public class FixedTableAttributes : ITableAttributes
    {
        public global::Android.Views.View View { get; set; }

        public Rectangle Rect { get; set; }

        public ScrollAxis Axis { get; set; }

        public Rectangle GetRectForOffset(Point offset, IGridLayoutManager layoutManager)
        {
            return new Rectangle(new Point(Axis == ScrollAxis.Horizontal ? Rect.X - offset.X : Rect.X, Axis == ScrollAxis.Vertical ? Rect.Y - offset.Y : Rect.Y), Rect.Size);
        }
    }
}
