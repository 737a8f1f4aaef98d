/*
 * Applies one IFormat to a decorated cell. The public constructor resolves a non-empty raw format
 * through the IFormatFinder registered with Splat's Locator, and uses NullFormat for an empty one.
 * MakeNew copies the resolved format to another cell without a second lookup.
 */
using Splat;

namespace ValsaNix.ViewModels.Adhoc.Style
{
    public class FormatDecorator : IDecorator
    {
        private readonly IFormat format;

        public FormatDecorator(string format, CellType cellType, int row, int column)
        {
            if (!string.IsNullOrEmpty(format))
            {
                var formatFinder = Locator.Current.GetService<IFormatFinder>();
                // True for any non-empty string, even when the finder returns its NullFormat
                // fallback.
                HasValue = true;
                this.format = formatFinder.GetFormat(format);
            }
            else
            {
                this.format = new NullFormat();
            }

            CellType = cellType;
            Row = row;
            Column = column;
        }

        private FormatDecorator(IFormat format, CellType cellType, bool hasValue, int row, int column)
        {
            this.format = format;
            CellType = cellType;
            HasValue = hasValue;
            Row = row;
            Column = column;
        }

        public CellType CellType { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }

        public bool HasValue { get; private set; } = false;

        public IDecorator MakeNew(int row, int column)
        {
            return new FormatDecorator(format, CellType, HasValue, row, column);
        }

        public void SetDecoration(IDecorated decorated)
        {
            decorated.ApplyFormat(format);
        }
    }
}
