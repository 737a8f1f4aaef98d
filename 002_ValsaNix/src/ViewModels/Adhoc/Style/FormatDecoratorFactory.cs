/*
 * Builds FormatDecorators. The empty variant passes an empty string, so its decorator gets
 * NullFormat and HasValue false without asking the format finder.
 */
namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class FormatDecoratorFactory : DecoratorFactory
    {
        public override IDecorator CreateEmptyDecorator(int row, int column, CellType cellType)
        {
            return new FormatDecorator(string.Empty, cellType, row, column);
        }

        public override IDecorator CreateNewDecorator(int row, int column, string style, CellType cellType)
        {
            return new FormatDecorator(style, cellType, row, column);
        }
    }
}
