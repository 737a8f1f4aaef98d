using System.ComponentModel;
using System.Windows.Input;
using ValsaNix.ViewModels.Account;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// Cell model for a selectable entry with a check mark.
    /// </summary>
    public class CheckMarkCellModel : ITableCellModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Property change event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the filter count.
        /// </summary>
        public string FilterCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the cell is selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets the check box image.
        /// </summary>
        public ImageSource CheckBox { get; set; } = "AdhocCheck";

        /// <summary>
        /// Gets or sets the subset id.
        /// </summary>
        public string SubsetID { get; set; }

        /// <summary>
        /// Gets or sets the tapped command.
        /// </summary>
        public ICommand Tapped { get; set; }
    }
}
