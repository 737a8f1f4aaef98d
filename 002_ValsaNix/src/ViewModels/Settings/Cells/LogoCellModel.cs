/*
 * Bindable cell describing an account header: a logo image, an account name, a server string and a
 * tap command. Each setter compares against the stored value and raises PropertyChanged only when
 * it differs. Until Logo is assigned, the cell shows a default image named by a string.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ValsaNix.ViewModels.Account;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Settings.Cells
{
    public class LogoCellModel : ITableCellModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ImageSource logo = "AccountLogoDefault";
        public ImageSource Logo
        {
            get => logo;
            set
            {
                if (Equals(logo, value)) return;
                logo = value;
                OnPropertyChanged();
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string accountName;
        public string AccountName
        {
            get => accountName;
            set
            {
                // Ordinal comparison: names that differ only in case still count as a change.
                if (string.Equals(accountName, value, StringComparison.Ordinal)) return;
                accountName = value;
                OnPropertyChanged();
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string server;
        public string Server
        {
            get => server;
            set
            {
                // Same rule as AccountName: only a differing string replaces the value and
                // notifies.
                if (string.Equals(server, value, StringComparison.Ordinal)) return;
                server = value;
                OnPropertyChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand tapped;
        public ICommand Tapped
        {
            get => tapped;
            set
            {
                if (Equals(tapped, value)) return;
                tapped = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Listeners get the caller's property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
