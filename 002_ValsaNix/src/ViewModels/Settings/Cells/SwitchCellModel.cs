/*
 * Bindable switch cell with an on/off flag and a title, raising PropertyChanged only when a value
 * actually changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ValsaNix.ViewModels.Account;

namespace ValsaNix.ViewModels.Settings.Cells
{
    public class SwitchCellModel : ITableCellModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isOn;
        public bool IsOn
        {
            get => isOn;
            set
            {
                // Repeating the current state is ignored, which stops a two-way binding from
                // bouncing the value back and forth.
                if (isOn == value) return;
                isOn = value;
                OnPropertyChanged();
            }
        }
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

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
