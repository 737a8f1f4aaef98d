/*
 * Bindable table cell with a title and a tap command. Each setter stores the new value and raises
 * PropertyChanged with that property's name, but stays silent when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ValsaNix.ViewModels.Account;

namespace ValsaNix.ViewModels.Settings.Cells
{
    public class ButtonCellModel : ITableCellModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string title;
        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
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
        /// CallerMemberName supplies the calling property's name, so setters pass nothing. Handlers
        /// run synchronously, and only if any are attached.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
