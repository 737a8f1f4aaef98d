using VelreBex.UnifiedView.Model;
using System.ComponentModel;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    /// <summary>
    /// Supplies any object of <see cref="VelreBex.UnifiedView.Model.ViewData"/> with info on its number format and decoration style
    /// </summary>
    public interface IStyleFormatExtractor
    {
        /// <summary>
        /// Adds style and format info to <see cref="VelreBex.UnifiedView.Model.ViewData"/> for later decoration use
        /// </summary>
        void RefineStyleFormat(ViewData data);

        /// <summary>
        /// Applies info on styling and number formatting to a <see cref="ITableCell"/>
        /// </summary>
        void ApplyStyleFormat(int rowIndex, int columnIndex, IDecorated decorated, DecoratorType decoratorType);
    }

    /// <summary>
    /// The description texts name the kind of header or value the style info is read for.
    /// </summary>
    public enum DecoratorType
    {
        [Description("Column")] Column,
        [Description("Row")] Row,

        /// <summary>
        /// Needs info on both <see cref="Column"/> and <see cref="Row"/>
        /// </summary>
        [Description("Value")]
        Value,
    }
}
