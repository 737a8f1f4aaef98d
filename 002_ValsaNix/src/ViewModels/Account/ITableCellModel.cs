namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// Marks a model that a table shows as one cell; the table picks the cell view registered for
    /// the model's type.
    /// </summary>
    public interface ITableCellModel
    {
    }
}
