/*
 * Decorator for unstyled cells: HasValue is false, SetDecoration leaves the cell unchanged, and
 * MakeNew returns another empty decorator. CellType is never assigned, so it keeps its default.
 */
namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class EmptyDecorator : IDecorator
    {
        public EmptyDecorator(int row, int column)
        {
            HasValue = false;
            Row = row;
            Column = column;
        }

        public CellType CellType { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }

        public bool HasValue { get; private set; }

        public void SetDecoration(IDecorated decorated)
        {
        }

        public IDecorator MakeNew(int row, int column)
        {
            return new EmptyDecorator(row, column);
        }
    }
}
