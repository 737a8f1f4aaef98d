/*
 * Picks the decorator for a cell. A null or empty style yields the subclass's empty decorator, and
 * any other style yields its styled decorator built from that string. An existing decorator is
 * copied to another row and column through its MakeNew.
 */
namespace ValsaNix.ViewModels.Adhoc.Style
{
    public abstract class DecoratorFactory : IDecoratorFactory
    {
        public IDecorator CreateDecorator(int row, int column, string style, CellType cellType)
        {
            if (string.IsNullOrEmpty(style))
            {
                return CreateDecorator(row, column, cellType);
            }

            return CreateNewDecorator(row, column, style, cellType);
        }

        public IDecorator CreateDecorator(int row, int column, IDecorator decorator)
        {
            return decorator.MakeNew(row, column);
        }

        public IDecorator CreateDecorator(int row, int column, CellType cellType)
        {
            return CreateEmptyDecorator(row, column, cellType);
        }

        public abstract IDecorator CreateNewDecorator(int row, int column, string style, CellType cellType);
        public abstract IDecorator CreateEmptyDecorator(int row, int column, CellType cellType);
    }
}
