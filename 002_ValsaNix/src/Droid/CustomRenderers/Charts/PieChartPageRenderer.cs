/*
 * Hosts a native MPAndroidChart pie chart in a PieChartPage on Android, following the same attach,
 * configure and subscribe flow as the bar and line renderers. Configure stores a
 * ChartConfiguration in a field because the ViewData handler later passes it to ToDroid, where it
 * decides whether values sit outside the slices on lines. On each ViewData change with a non-null
 * value, the ChartViewModel's PieData is converted, its Parent is shown as the centre text, and
 * the chart is refreshed.
 */
using System.Linq;
using Android.Content;
using ValsaNix.ViewModels.Adhoc.Charts;
using ValsaNix.ViewModels.Adhoc.Charts.ChartData;
using ValsaNix.Views.AdHoc.Charts;
using MikePhil.Charting.Charts;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PieChartPage), typeof(ValsaNix.Droid.CustomRenderers.Charts.PieChartPageRenderer))]
namespace ValsaNix.Droid.CustomRenderers.Charts
{
    public class PieChartPageRenderer : PageRenderer
    {
        readonly Context context;
        private PieChartPage pieChartPage;
        private PieChart pieChartView;
        /// <summary>
        /// Created in Configure, which runs before the handler is attached, so the handler finds it
        /// already set.
        /// </summary>
        ChartConfiguration config;
        public PieChartPageRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is PieChartPage pieChartPage)
            {
                this.pieChartPage = pieChartPage;
                RemoveAllViews();
                pieChartView = new PieChart(context);
                AddView(pieChartView);
                Invalidate();
                RequestLayout();
                Configure();
                Element.PropertyChanged += (obj, arg) =>
                {
                    if (arg.PropertyName == nameof(BaseChartPage.ViewData) && Element is BaseChartPage)
                    {
                        if (obj is BaseChartPage page)
                        {
                            if (!page.ViewData.Values.Any(c => c.Any(d => d != null)))
                            {
                                return;
                            }
                        }

                        var pieData = ((Element as BaseChartPage).BindingContext as ChartViewModel).PieData;
                        pieChartView.Data = pieData.ToDroid(config);
                        // The hole shows the PieData's Parent text; Configure makes the hole
                        // transparent, so the text sits over the page background.
                        pieChartView.CenterText = pieData.Parent;
                        // Slice labels share the data set's value text colour.
                        pieChartView.SetEntryLabelColor(pieData.Set.ValueTextColor.ToAndroid().ToArgb());
                        pieChartView.Invalidate();
                        pieChartView.Data.NotifyDataChanged();
                        pieChartView.NotifyDataSetChanged();
                    }
                };

            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Child 0 is the only view this renderer adds, and it takes the renderer's full size.
            GetChildAt(0).Layout(0, 0, r - l, b - t);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            GetChildAt(0).Measure(widthMeasureSpec, heightMeasureSpec);
        }

        private void Configure()
        {
            config = new ChartConfiguration();
            
            // Extra offsets of 20 on both sides and a hidden legend leave horizontal room around
            // the pie.
            pieChartView.ExtraLeftOffset = 20;
            pieChartView.ExtraRightOffset = 20;
            pieChartView.Legend.Enabled = false;
            pieChartView.Description = null;
            pieChartView.SetHoleColor((int)Android.Graphics.Color.Transparent);
        }
    }
}
