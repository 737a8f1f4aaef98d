using System.Collections.Generic;
using PropertyChanged;
using ValsaNix.Extensions;
using ValsaNix.ViewModels.Adhoc.Style;
using Xamarin.Forms;

namespace ValsaNix.Models.AdHoc
{
    /// <summary>
    /// A value cell of the ad hoc grid with its formatted text and its microchart bar.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class GridValueCellModel : IGridCellModel, IDecorated
    {
        /// <summary>
        /// Left and right padding of the value in GridValueCell.xaml.
        /// </summary>
        private const double HorizontalPadding = 5 + 5;

        /// <summary>
        /// Gets or sets the shown text; empty for an empty cell.
        /// </summary>
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the number behind the text.
        /// </summary>
        public double RawValue { get; set; }

        /// <summary>
        /// Gets or sets the share of the cell width the microchart bar fills, from 0 to 1.
        /// </summary>
        public double MicroChartPercentage { get; set; }

        /// <summary>
        /// Gets or sets the colour of the microchart bar.
        /// </summary>
        public Color MicroChartColor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the microchart bar is shown.
        /// </summary>
        public bool MicroChartVisible { get; set; }

        /// <summary>
        /// Gets or sets the background colour given by the view's style.
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.Default;

        /// <summary>
        /// Gets or sets the text colour given by the view's style.
        /// </summary>
        public Color TextColor { get; set; } = Color.Default;

        /// <inheritdoc />
        public void ApplyStyle(Dictionary<StyleType, Color> styleDict)
        {
            if (styleDict.TryGetValue(StyleType.BackgroundColor, out var backgroundColor))
            {
                BackgroundColor = backgroundColor;
            }

            if (styleDict.TryGetValue(StyleType.Color, out var textColor))
            {
                TextColor = textColor;
            }
        }

        /// <summary>
        /// Shows the raw value in the given format; an empty cell stays empty.
        /// </summary>
        public void ApplyFormat(IFormat format)
        {
            if (!string.IsNullOrEmpty(Value))
            {
                Value = format.GetFormattedString(RawValue);
            }
        }

        /// <summary>
        /// Width the value needs: its text in the given font and its padding.
        /// </summary>
        public double Measure(ITextMeasure measure, Font font)
        {
            return measure.Mesaure(Value, font).Width + HorizontalPadding;
        }
    }
}
