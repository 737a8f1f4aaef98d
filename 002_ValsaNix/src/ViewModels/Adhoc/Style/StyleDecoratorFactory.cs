/*
 * Builds style decorators for the extractors: a cell with a style string gets a parsed
 * StyleDecorator, and an empty cell gets an EmptyDecorator that ignores the cell type.
 */
using ValsaNix.ViewModels;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class StyleDecoratorFactory : DecoratorFactory
    {
        public override IDecorator CreateEmptyDecorator(int row, int column, CellType cellType)
        => new EmptyDecorator(row, column);

        public override IDecorator CreateNewDecorator(int row, int column,
                                                      string style, CellType cellType)
        => new StyleDecorator(style, cellType, row, column);
    }
}
