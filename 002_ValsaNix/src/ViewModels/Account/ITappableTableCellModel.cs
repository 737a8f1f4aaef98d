/*
 * A table cell model that raises property changes and exposes a Tapped command.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ValsaNix.ViewModels.Account
{
    public interface ITappableTableCellModel : ITableCellModel, INotifyPropertyChanged
    {
        ICommand Tapped { get; }
    }
}
