using System;
using ValsaNix.ViewModels.Adhoc.Charts;
using VelreBex.UnifiedView.Model;
using Xamarin.Forms;

namespace ValsaNix.Views.AdHoc.Charts
{
    /// <summary>
    /// A tab of the ad hoc report that draws the view data. ViewData follows the ViewData of the
    /// ChartViewModel in the binding context; the platform renderer redraws when it changes.
    /// </summary>
    public class BaseChartPage : ContentPage
    {
        public static readonly BindableProperty ViewDataProperty = BindableProperty.Create(nameof(ViewData), typeof(ViewData), typeof(BaseChartPage), default(ViewData));

        public BaseChartPage()
        {
            this.SetBinding(ViewDataProperty, nameof(ChartViewModel.ViewData));
        }

        /// <summary>
        /// Gets or sets the data the chart shows.
        /// </summary>
        public ViewData ViewData
        {
            get => (ViewData)GetValue(ViewDataProperty);
            set => SetValue(ViewDataProperty, value);
        }

        /// <summary>
        /// Gets how many x units are visible at once when at most the given number of entries
        /// should show; each x unit holds one entry of every data set, so 20 entries of 4 sets
        /// give 5 units.
        /// </summary>
        public double GetXRange(float maximumVisibleEntries, int dataSetCount = 1)
        {
            return maximumVisibleEntries / Math.Max(1, dataSetCount);
        }
    }
}
