using System.Collections.Generic;
using PropertyChanged;
using ValsaNix.Extensions;
using ValsaNix.ViewModels.Adhoc.Style;
using VelreBex.UnifiedView.Model;
using Xamarin.Forms;

namespace ValsaNix.Models.AdHoc
{
    /// <summary>
    /// A row or column header of the ad hoc grid, showing one axis element indented by its level,
    /// with an arrow when the element can be expanded or collapsed.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class GridHeaderCellModel : IGridCellModel, IDecorated
    {
        /// <summary>
        /// Extra left padding per indent level below the first.
        /// </summary>
        private const double IndentWidth = 12;

        /// <summary>
        /// Width and spacing of the drill indicator in GridHeaderCell.xaml.
        /// </summary>
        private const double DrillIndicatorWidth = 10 + 8;

        /// <summary>
        /// Gets or sets the axis element the header shows.
        /// </summary>
        public AxisElement Element { get; set; }

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        public string Name => Element?.Name ?? string.Empty;

        /// <summary>
        /// Gets the padding; elements of a hierarchy are indented by their level (indent 1 is the
        /// top level, 0 is an element outside a hierarchy).
        /// </summary>
        public Thickness Padding
        {
            get
            {
                var level = Element != null && Element.Indent > 0 ? Element.Indent - 1 : 0;
                return new Thickness(5 + level * IndentWidth, 8, 5, 8);
            }
        }

        /// <summary>
        /// Gets the arrow for the drill state: right for a collapsed element, down for an expanded
        /// one, none for an element that cannot be drilled.
        /// </summary>
        public ImageSource DrillIndicator
        {
            get
            {
                switch (Element?.DrillState)
                {
                    case AxisDrillState.Collapsed:
                        return "AdhocRightArrow";
                    case AxisDrillState.Expaned:
                        return "ArrowDown";
                    default:
                        return null;
                }
            }
        }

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
        /// A header shows an element name, not a number, so number formats leave it as it is.
        /// </summary>
        public void ApplyFormat(IFormat format)
        {
        }

        /// <summary>
        /// Width the header needs: its text in the given font, its padding and the drill arrow.
        /// </summary>
        public double Measure(ITextMeasure measure, Font font)
        {
            var width = measure.Mesaure(Name, font).Width + Padding.HorizontalThickness;
            return DrillIndicator != null ? width + DrillIndicatorWidth : width;
        }
    }
}
