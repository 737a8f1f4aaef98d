using VelreBex.UnifiedView.Model;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    /// <summary>
    /// Describes an object containing a webview compatible style attribut for decorating a cell
    /// </summary>
    public interface IDecorator
    {
        /// <summary>
        /// The <see cref="CellType"/> of the decorator, specifies in which position it will apply
        /// </summary>
        CellType CellType { get; }
        /// <summary>
        /// Row and column indexes the decoration applies to.
        /// </summary>
        int Row { get; }
        int Column { get; }
        /// <summary>
        /// False for a decorator created without a style.
        /// </summary>
        bool HasValue { get; }

        /// <summary>
        /// Creates a decorator with a new row and column index
        /// </summary>
        IDecorator MakeNew(int row, int column);

        /// <summary>
        /// Gives a <see cref="ITableCell"/> the decorator's style
        /// </summary>
        void SetDecoration(IDecorated decorated);
    }

    /// <summary>
    /// Supplies <see cref="IDecorator"/>s
    /// </summary>
    public interface IDecoratorFactory
    {
        /// <summary>
        /// Returns a decorator with the received style, row and column
        /// </summary>
        IDecorator CreateDecorator(int row, int column, string style, CellType cellType);

        /// <summary>
        /// Returns an empty decorator with the received row and column
        /// </summary>
        IDecorator CreateDecorator(int row, int column, CellType cellType);

        /// <summary>
        /// Returns a copy of the received decorator decorator with the new received row and column
        /// </summary>
        IDecorator CreateDecorator(int row, int column, IDecorator decorator);
    }

    /// <summary>
    /// Header cells, column headers or row headers.
    /// </summary>
    public enum CellType
    {
        Header,
        Column,
        Row
    }
}
