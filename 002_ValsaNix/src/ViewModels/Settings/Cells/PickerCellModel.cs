/*
 * Bindable picker cell holding a list of choices, the selected index and a title. Setters notify
 * only on change. The index is never checked against the list, so callers may store -1 or an
 * out-of-range value and must read it defensively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ValsaNix.ViewModels.Account;

namespace ValsaNix.ViewModels.Settings.Cells
{
    public class PickerCellModel : ITableCellModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<string> elements;
        public IList<string> Elements
        {
            get => elements;
            set
            {
                // Lists are compared by reference, so a new list with the same contents still
                // notifies, while editing the current list in place raises nothing.
                if (Equals(elements, value)) return;
                elements = value;
                OnPropertyChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int selectedIndex = 0;
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // Setting the same index again raises no event, so a caller that needs a refresh
                // must first move the index to another value.
                if (selectedIndex == value) return;
                selectedIndex = value;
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
