using System.ComponentModel;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// Cell model for a line of explanatory text.
    /// </summary>
    public class AccountLabelCellModel : ITableCellModel, INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        public string Text { get; set; }
    }
}
