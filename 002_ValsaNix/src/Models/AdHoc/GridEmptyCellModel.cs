namespace ValsaNix.Models.AdHoc
{
    /// <summary>
    /// A corner cell above the row headers and left of the column headers; it shows nothing.
    /// </summary>
    public class GridEmptyCellModel : IGridCellModel
    {
    }
}
