/*
 * Bindable detail cell holding a title and a tap command. Its setters notify listeners only on a
 * real change: ordinal comparison for the string, Equals for the command.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ValsaNix.ViewModels.Account;

namespace ValsaNix.ViewModels.Settings.Cells
{
    public class DetailCellModel : ITableCellModel, INotifyPropertyChanged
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
                // Static object.Equals treats two nulls as equal and otherwise defers to the
                // command's own Equals, so reassigning the same command raises no event.
                if (Equals(tapped, value)) return;
                tapped = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
