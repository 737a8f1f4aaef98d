/*
 * Provides a grid header cell that exposes its label's font, and a label whose measured size comes
 * from a cell-size service looked up through Splat's locator.
 */
using Splat;
using Xamarin.Forms;

namespace ValsaNix.Views.AdHoc.GridCells
{
    public partial class GridHeaderCell : ViewCell
    {
        public GridHeaderCell()
        {
            InitializeComponent();

        }
        public Font TitleFont => Font.SystemFontOfSize(label.FontSize);
    }

    public class CustomLabel : Label
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Xamarin.Forms.Size size = Locator.Current.GetService<ICellSizeHandler>().GetViewSize(this);

            // The request and the minimum are the same size, so layout has no smaller fallback
            // size for this label.
            return new SizeRequest(size, size);
        }
    }
}
