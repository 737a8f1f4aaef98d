using System.ComponentModel;
using System.Windows.Input;
using ValsaNix.ViewModels.Account;
using PropertyChanged;

namespace ValsaNix.ViewModels.Adhoc.Edit.Cells
{
	/// <summary>
	/// The view model for a tappable label cell.
	/// </summary>
	public class AdhocLabelCellModel : ITappableTableCellModel
	{
		/// <summary>
		/// Gets or sets a string for the title of the label.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets a command for a tap event.
		/// </summary>
		public ICommand Tapped { get; set; }

		/// <summary>
		/// Gets or sets a bool which marks the cell as enable or not.
		/// </summary>
		public bool IsEnable { get; set; }

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
