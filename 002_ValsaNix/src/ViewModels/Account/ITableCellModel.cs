namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// Marks a model that a table shows as one cell; the table picks the cell view registered for
    /// the model's type, and the cell follows the model's property changes.
    /// </summary>
    public interface ITableCellModel : System.ComponentModel.INotifyPropertyChanged
    {
    }
}
