/*
 * Sheet area given by two RowColumn corners, stored exactly as passed.
 */
namespace VelreBex.UnifiedView.Model
{
    public class SheetRectangle
    {
        public SheetRectangle(RowColumn upperLeft, RowColumn lowerRight)
        {
            this.UpperLeft = upperLeft;
            this.LowerRight = lowerRight;
        }

        public RowColumn UpperLeft { get; set; }
        public RowColumn LowerRight { get; set; }
    }
}
