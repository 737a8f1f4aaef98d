/*
 * Bindable cell pairing a title with an information text and a tap command. Every setter skips
 * unchanged values and otherwise raises PropertyChanged for that property, letting a bound view
 * refresh just the changed field.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ValsaNix.ViewModels.Account;

namespace ValsaNix.ViewModels.Settings.Cells
{
    public class InformationCellModel : ITableCellModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string title;
        public string Title
        {
            get => title;
            set
            {
                // The comparison is ordinal and case-sensitive, so changing "abc" to "ABC" counts
                // as a change and raises the event.
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                OnPropertyChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string information;
        public string Information
        {
            get => information;
            set
            {
                if (string.Equals(information, value, StringComparison.Ordinal)) return;
                information = value;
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
        /// The property name comes from CallerMemberName, so renaming a property also renames what
        /// listeners receive.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
