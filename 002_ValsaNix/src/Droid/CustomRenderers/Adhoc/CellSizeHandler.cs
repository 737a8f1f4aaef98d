/*
 * Measures Xamarin.Forms cells and views on Android through their platform renderers, and is
 * registered with DependencyService. GetContentSize keeps one renderer per content view type in a
 * dictionary, points it at each new view with SetElement and returns the size in pixels.
 * GetViewSize fetches or creates a renderer on every call and returns its desired size converted
 * from pixels.
 */
using System.Collections.Generic;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Size = Xamarin.Forms.Size;

[assembly: Dependency(typeof(ValsaNix.Droid.CustomRenderers.Adhoc.CellSizeHandler))]
namespace ValsaNix.Droid.CustomRenderers.Adhoc
{
    /// <summary>
    /// Measures cell content in pixels, reusing one renderer per content view type so that repeated
    /// measuring avoids creating renderers.
    /// </summary>
    public class CellSizeHandler : Views.AdHoc.ICellSizeHandler
    {
        private readonly Context context;
        /// <summary>
        /// Keyed by the runtime type of cell.View. Nothing in this class removes entries, so each
        /// renderer lives as long as the handler.
        /// </summary>
        private readonly Dictionary<System.Type, IVisualElementRenderer> renderes = new Dictionary<System.Type, IVisualElementRenderer>();

        /// <summary>
        /// Measures in the current activity, as DependencyService creates it.
        /// </summary>
        public CellSizeHandler() : this(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity) { }

        public CellSizeHandler(Context context)
        {
            this.context = context;
        }

        public Size GetContentSize(ViewCell cell)
        {
            try
            {
                var renderer = renderes.GetValueOrDefault(cell.View.GetType());
                // A cached renderer is pointed at the new view before measuring, so the size below
                // belongs to this cell and not to the last cell of that type.
                if (renderer != null) renderer.SetElement(cell.View);
                if (renderer == null)
                {
                    renderer = Platform.GetRenderer(cell.View)
                        ?? Platform.CreateRendererWithContext(cell.View, context);

                    renderes[cell.View.GetType()] = renderer;
                }

                // Measures without bounds. If either dimension comes back zero or negative, the
                // renderer's native desired size within 10000 by 10000 is used instead.
                var result = renderer.Element.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins);
                if (result.Request.Height <= 0 || result.Request.Width <= 0)
                {
                    result = renderer.GetDesiredSize(10000, 10000);
                }
                return new Size(context.ToPixels(result.Request.Width), context.ToPixels(result.Request.Height));

            }
            catch
            {
                // Any exception during lookup, rendering or measuring gives a zero size instead of
                // reaching the caller.
                return new Size(0, 0);
            }
        }

        public Size GetViewSize(Xamarin.Forms.View view)
        {
            var renderer = Platform.GetRenderer(view) ?? Platform.CreateRendererWithContext(view, context);

            var result = renderer.GetDesiredSize(10000, 10000);

            return new Size(context.FromPixels(result.Request.Width), context.FromPixels(result.Request.Height));
        }
    }
}
