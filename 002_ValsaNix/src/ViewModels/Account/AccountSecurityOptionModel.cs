using System.ComponentModel;
using System.Windows.Input;
using static ValsaNix.Views.Account.SecuritySetting;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// One choice of the account security cell.
    /// </summary>
    public class AccountSecurityOptionModel : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the security type this choice stands for.
        /// </summary>
        public SettingType Type { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device offers this choice; a disabled
        /// choice is not shown.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets the command that selects this choice.
        /// </summary>
        public ICommand Tapped { get; set; }
    }
}
