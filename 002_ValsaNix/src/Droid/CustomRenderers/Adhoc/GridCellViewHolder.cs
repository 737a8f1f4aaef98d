/*
 * Hosts one Xamarin.Forms ViewCell inside an Android ViewGroup so the grid table can show
 * templated content in each cell. UpdateContent builds the cell from the template once, rebinds it
 * to each new data item and swaps in the renderer's native view. OnMeasure and OnLayout then
 * convert Android pixel sizes into Forms units for the renderer's element. OnLayout uses the
 * renderer without a null check, so UpdateContent must have run before layout.
 */
using Android.Content;
using Android.Views;
using ValsaNix.Views.AdHoc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Point = Xamarin.Forms.Point;

namespace ValsaNix.Droid.CustomRenderers.Adhoc
{
    public class GridCellViewHolder : ViewGroup
    {
        private IVisualElementRenderer renderer;

        private ViewCell cell;

        private global::Android.Views.View view;

        public GridCellViewHolder(Context context) : base(context)
        {

        }

        public void UpdateContent(DataTemplate template, object dataContext, GridView gridView)
        {
            // The cell is built only on first use and reused afterwards. A DataTemplateSelector
            // therefore picks the template from the first data item only, not again on each reuse.
            if (cell == null)
            {
                if (template is DataTemplateSelector selector)
                {
                    cell = selector.SelectTemplate(dataContext, gridView.Parent).CreateContent() as ViewCell;
                }
                else
                {
                    cell = template.CreateContent() as ViewCell;
                }
            }

            cell.BindingContext = dataContext;
            cell.Parent = gridView;

            renderer = Platform.GetRenderer(cell.View) ?? Platform.CreateRendererWithContext(cell.View, Context);
            // Registering the renderer lets later calls for the same view find it through
            // GetRenderer instead of creating another.
            Platform.SetRenderer(cell.View, renderer);

            // The previous native child is removed before the new one is added, so the holder has
            // at most one child.
            if (this.view != null)
            {
                RemoveView(this.view);
            }

            this.view = renderer.View;
            AddView(this.view);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Converts the pixel bounds into Forms units and lays the element out from the origin
            // so it fills the holder.
            var size = new Size(Context.FromPixels(r - l), Context.FromPixels(b - t));
            renderer.Element.Layout(new Rectangle(Point.Zero, size));
            renderer.UpdateLayout();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Until UpdateContent has run there is nothing to measure, and the method returns
            // without setting a measured size.
            if (renderer == null)
            {
                return;
            }

            var width = MeasureSpec.GetSize(widthMeasureSpec);
            var height = MeasureSpec.GetSize(heightMeasureSpec);

            var widthInUnits = Context.FromPixels(width);
            var heightInUnits = Context.FromPixels(height);

            var measure = renderer.Element.Measure(widthInUnits, heightInUnits, MeasureFlags.IncludeMargins);

            // A zero spec size means no width was given. The element's current width is used if it
            // is positive, otherwise its requested width, converted back to pixels. For example,
            // Width 0 and Request.Width 40 gives ToPixels(40).
            if (width == 0)
            {
                width = (int)Context.ToPixels(renderer.Element.Width > 0 ? renderer.Element.Width : measure.Request.Width);
            }

            if (height == 0)
            {
                height = (int)Context.ToPixels(renderer.Element.Height > 0 ? renderer.Element.Height : measure.Request.Height);
            }

            SetMeasuredDimension(width, height);
        }
    }
}
