using System.Collections.Generic;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    /// <summary>
    /// Describes an object that can be decorated by a <see cref="IDecorator"/> if it fits the <see cref="IDecorator.CellType"/>
    /// </summary>
    public interface IDecorated
    {
        /// <summary>
        /// Sets the colors given for each style type.
        /// </summary>
        void ApplyStyle(Dictionary<StyleType, Color> styleDict);
        /// <summary>
        /// Formats the cell's number with the given format.
        /// </summary>
        void ApplyFormat(IFormat format);
    }
}
