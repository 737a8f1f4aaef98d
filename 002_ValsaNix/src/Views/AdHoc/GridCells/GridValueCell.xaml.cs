/*
 * Shows a grid value row whose microchart element is stretched horizontally according to
 * MicroChartPercentage. The constructor binds that property to the same-named property of the
 * cell's binding context, and the OnPropertyChanged override resizes the chart whenever the value
 * changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.AdHoc.GridCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridValueCell : ViewCell
    {
        public static readonly BindableProperty MicroChartPercentageProperty = BindableProperty.Create(nameof(MicroChartPercentage), typeof(double), typeof(GridValueCell), defaultBindingMode: BindingMode.TwoWay);
        public double MicroChartPercentage
        {
            get => (double)GetValue(MicroChartPercentageProperty);
            set
            {
                // Equal values return early, so no resize or notification follows.
                if (MicroChartPercentage == value) return;
                SetValue(MicroChartPercentageProperty, value);
                OnPropertyChanged(nameof(MicroChartPercentage));
            }
        }
        
        public GridValueCell()
        {
            InitializeComponent();
            // The binding path is the property's own name, so the binding context must expose a
            // MicroChartPercentage value.
            this.SetBinding(MicroChartPercentageProperty, nameof(MicroChartPercentage));
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if(propertyName == nameof(MicroChartPercentage))
            {
                // Only the width follows the percentage: x and y stay at 0 and height at 1, so 0.4
                // gives bounds (0, 0, 0.4, 1).
                AbsoluteLayout.SetLayoutBounds(microchart, new Rectangle(0,0,MicroChartPercentage, 1));
            }
        }

        #region Properties

        /// <summary>
        /// A new system font is built at the label's current size on every read.
        /// </summary>
        public Font TitleFont { get => Font.SystemFontOfSize(label.FontSize); }

        #endregion
    }
}
