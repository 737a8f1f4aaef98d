/*
 * Sheet cell coordinate set by the constructor and still mutable afterward; SheetRectangle uses
 * two as its corners.
 */
using System.ComponentModel.DataAnnotations;

namespace VelreBex.UnifiedView.Model
{
    public class RowColumn
    {
        public RowColumn(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }

        public int Row { get; set; }
        public int Column { get; set; }
    }
}
