using System.ComponentModel;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// Cell model for the sign-in method of an account: user name and password, or the corporate
    /// login (SAML single sign-on).
    /// </summary>
    public class AccountSamlCellModel : ITableCellModel, INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the corporate login is chosen.
        /// </summary>
        public bool IsSaml { get; set; }
    }
}
