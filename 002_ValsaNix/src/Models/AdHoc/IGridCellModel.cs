namespace ValsaNix.Models.AdHoc
{
    /// <summary>
    /// A cell of the ad hoc grid: the empty corner, a row or column header, or a value.
    /// </summary>
    public interface IGridCellModel
    {
    }
}
