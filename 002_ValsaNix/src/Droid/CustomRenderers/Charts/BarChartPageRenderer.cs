/*
 * Hosts native MPAndroidChart bar and line charts inside Xamarin.Forms pages on Android. When a
 * page is attached, each renderer replaces its children with a single chart view and applies fixed
 * axis and colour settings. It then subscribes to the page's PropertyChanged. Each later ViewData
 * change that carries at least one non-null value pulls bar or line data from the page's
 * ChartViewModel, converts it with ChartDataConverter and refreshes the chart. OnMeasure and
 * OnLayout hand the renderer's full size to that one child, so Configure and the handler both rely
 * on the chart created in OnElementChanged.
 */
using Android.Content;
using Android.Views;
using ValsaNix.ViewModels.Adhoc.Charts;
using ValsaNix.ViewModels.Adhoc.Charts.ChartData;
using ValsaNix.Views.AdHoc.Charts;
using ValsaNix.Droid.CustomRenderers.Helpers;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(BarChartPage), typeof(ValsaNix.Droid.CustomRenderers.Charts.BarChartPageRenderer))]
[assembly: ExportRenderer(typeof(LineChartPage), typeof(ValsaNix.Droid.CustomRenderers.Charts.LineChartPageRenderer))]
namespace ValsaNix.Droid.CustomRenderers.Charts
{
    /// <summary>
    /// Renders a BarChartPage; the chart field is replaced with a fresh BarChart each time a new
    /// BarChartPage is attached.
    /// </summary>
    public class BarChartPageRenderer : PageRenderer
    {
        
        readonly Context context;
        private BarChartPage barChartPage;
        private BarChart barChart;
        public BarChartPageRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
            // Acts only when the new element is a BarChartPage; for any other element the existing
            // children and handlers are left as they were.
            if (e.NewElement is BarChartPage barChartPage)
            {
                this.barChartPage = barChartPage;
                // Clearing the children first keeps the chart at index 0, which OnMeasure and
                // OnLayout reach through GetChildAt(0).
                RemoveAllViews();
                barChart = new BarChart(context);
                AddView(barChart);
                Invalidate();
                RequestLayout();
                // Configure writes straight to barChart, so it has to run after the chart is
                // created above.
                Configure();
                Element.PropertyChanged += (obj, arg) =>
                {
                    // Only ViewData changes trigger a refresh, but the bars drawn come from the
                    // ChartViewModel binding context; ViewData serves only as the trigger and the
                    // emptiness check.
                    if (arg.PropertyName == nameof(BaseChartPage.ViewData) && Element is BaseChartPage)
                    {
                        if (obj is BaseChartPage page)
                        {
                            // Skips the refresh when ViewData has no entries or every collection
                            // in it holds only nulls; for example, values [null] and [] leave the
                            // previous chart untouched.
                            if (!page.ViewData.Values.Any(c => c.Any(d => d != null)))
                            {
                                return;
                            }
                        }

                        var barData = ((Element as BaseChartPage).BindingContext as ChartViewModel).BarData;
                        var droidBarData = barData.ToDroid();
                        // Axis labels come from the names of the first set's values, looked up by
                        // x index.
                        barChart.XAxis.ValueFormatter = barData.XAxisFormattter();
                        
                        barChart.Data = droidBarData;
                        
                        // Notifying before FitScreen lets the chart recompute its axis bounds from
                        // the new data, which the zoom reset and the visible-range limit below
                        // depend on.
                        barChart.Data.NotifyDataChanged();
                        barChart.NotifyDataSetChanged();
                        barChart.FitScreen();
                        // The widest x span shown at once comes from the page's GetXRange, called
                        // with 20 and the number of data sets; data wider than that is reached by
                        // scrolling.
                        barChart.SetVisibleXRangeMaximum(barChartPage.GetXRange(20f, droidBarData.DataSetCount).ToFloat());

                        barChart.Data.NotifyDataChanged();
                        barChart.NotifyDataSetChanged();
                    }
                };

            }
        }

        /// <summary>
        /// Places the chart at the renderer's full size in local coordinates; for example, l=0,
        /// r=1080, t=100, b=1900 gives a 1080×1800 chart at (0,0).
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            GetChildAt(0).Layout(0, 0, r - l, b - t);
        }

        /// <summary>
        /// Passes the renderer's own measure specs to the chart unchanged, so it asks for the same
        /// space.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            GetChildAt(0).Measure(widthMeasureSpec, heightMeasureSpec);
        }


        /// <summary>
        /// Sets an x granularity of 1 so each label matches one category, with labels at the bottom
        /// tilted 45 degrees and centred for grouped bars. It also clears the description, shows
        /// only a formatted left axis, and applies the ChartConfiguration text colour to the
        /// legend, axes and no-data text.
        /// </summary>
        private void Configure()
        {
            var config = new ChartConfiguration();
            barChart.KeepPositionOnRotation = true;
            barChart.XAxis.Granularity = 1f;
            barChart.XAxis.Position = XAxis.XAxisPosition.Bottom;
            barChart.XAxis.LabelRotationAngle = -45;
            barChart.XAxis.SetCenterAxisLabels(true);
            barChart.Description = null;
            barChart.AxisLeft.ValueFormatter = config.ValueFormatter;
            barChart.AxisRight.Enabled = false;
            barChart.SetNoDataTextColor(config.TextColor.ToAndroid());
            barChart.Legend.TextColor = config.TextColor.ToAndroid();
            barChart.XAxis.TextColor = config.TextColor.ToAndroid();
            barChart.AxisLeft.TextColor = config.TextColor.ToAndroid();
        }

    }

    /// <summary>
    /// Follows the same lifecycle as the bar renderer, for a LineChartPage fed from LineData; its
    /// Configure sets no text colours.
    /// </summary>
    public class LineChartPageRenderer : PageRenderer
    {
        readonly Context context;
        private LineChartPage lineChartPage;
        private LineChart lineChart;
        public LineChartPageRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is LineChartPage lineChartPage)
            {
                this.lineChartPage = lineChartPage;
                RemoveAllViews();
                lineChart = new LineChart(context);
                AddView(lineChart);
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

                        var chartViewModel = ((Element as BaseChartPage).BindingContext as ChartViewModel);
                        var lineData = chartViewModel.LineData;
                        lineChart.Data = lineData.ToDroid();
                        // Adds one x unit of space after the last point, so the final point does
                        // not sit on the chart's right edge.
                        lineChart.XAxis.SpaceMax = 1;
                        lineChart.XAxis.ValueFormatter = lineData.XAxisFormattter();
                        lineChart.Data.NotifyDataChanged();
                        lineChart.NotifyDataSetChanged();
                        lineChart.FitScreen();
                        // Calls GetXRange with only the value 100, whereas the bar chart also
                        // passes its data set count.
                        lineChart.SetVisibleXRangeMaximum(lineChartPage.GetXRange(100f).ToFloat());
                        lineChart.Data.NotifyDataChanged();
                        lineChart.NotifyDataSetChanged();
                    }
                };

            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            GetChildAt(0).Layout(0, 0, r - l, b - t);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            GetChildAt(0).Measure(widthMeasureSpec, heightMeasureSpec);
        }

        private void Configure()
        {
            var config = new ChartConfiguration();
            lineChart.KeepPositionOnRotation = true;
            lineChart.XAxis.Granularity = 1f;
            lineChart.XAxis.Position = XAxis.XAxisPosition.Bottom;
            lineChart.XAxis.LabelRotationAngle = -45;
            lineChart.Description = null;
            lineChart.AxisLeft.ValueFormatter = config.ValueFormatter;
            lineChart.AxisRight.Enabled = false;
        }
    }
}
