using System.ComponentModel;
using System.Windows.Input;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// Cell model for the button that deletes an existing account.
    /// </summary>
    public class AccountDeleteCellModel : ITappableTableCellModel
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }

        /// <inheritdoc />
        public ICommand Tapped { get; set; }
    }
}
