/*
 * Renders the Forms GridView as a TableFixHeaders control backed by a GridAdapter and a click
 * listener. The native control is built when the first element arrives. After that, each change of
 * Source remeasures the cells and rebuilds the decorations. It also copies the sizes, frozen
 * counts and blank header flags to the adapter.
 */
using Android.Content;
using Android.Views;
using ValsaNix.Droid.CustomRenderers.Adhoc.Adapter;
using ValsaNix.Droid.CustomRenderers.Adhoc.View;
using ValsaNix.Views.AdHoc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GridView), typeof(ValsaNix.Droid.CustomRenderers.Adhoc.GridViewRenderer))]
namespace ValsaNix.Droid.CustomRenderers.Adhoc
{
    public class GridViewRenderer : ViewRenderer<GridView, TableFixHeaders>
    {
        public GridViewRenderer(Context context) : base(context) { }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Other property changes are ignored, as are adapters that are not a GridAdapter.
            if (e.PropertyName == nameof(GridView.Source) && Control.Adapter is GridAdapter adapter)
            {
                (System.Collections.Generic.IList<double> Width, System.Collections.Generic.IList<double> Height) sizes = Element.UpdateSizes(Element.Source, new CellSizeHandler(Context));
                adapter.Decorations = Element.CreateDecorations();
                adapter.ColumnWidths = sizes.Width;
                adapter.RowHeights = sizes.Height;
                adapter.FrozenRows = Element.FrozenRows;
                adapter.FrozenColumns = Element.FrozenColumns;
                adapter.BlankRowHeaders = Element.BlankRowHeaders;
                adapter.BlankColumnHeaders = Element.BlankColumnHeaders;
                // Data is set last because its setter notifies the observers. The sizes and
                // settings above are already on the adapter when the table relays out.
                adapter.Data = Element.Source;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<GridView> e)
        {
            base.OnElementChanged(e);
            // Checking Control == null means a replacement element reuses the existing table
            // instead of building a second one.
            if (Control == null && e.NewElement != null)
            {
                var tableView = new TableFixHeaders(Context)
                {
                    Adapter = new GridAdapter(Element),
                    OnItemClickListener = new Listener.GridClickListener(Element)
                };
                base.SetNativeControl(tableView);
                Control.SetBackgroundColor(e.NewElement?.BackgroundColor.ToAndroid() ?? Color.White.ToAndroid());
            }
        }
    }
}
