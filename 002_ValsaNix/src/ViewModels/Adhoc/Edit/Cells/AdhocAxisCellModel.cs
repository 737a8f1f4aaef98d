using System.ComponentModel;
using System.Windows.Input;
using VelreBex.Resource;
using ValsaNix.ViewModels.Account;
using PropertyChanged;

namespace ValsaNix.ViewModels.Adhoc.Edit.Cells
{
	/// <summary>
	/// The cell model for the axis section view.
	/// </summary>
	public class AdhocAxisCellModel : ITappableTableCellModel
	{
		/// <summary>
		/// Gets or sets the automation id of the cell.
		/// </summary>
		public string AutomationId { get; set; }

		/// <summary>
		/// Gets or sets the title of the current axis element.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the information string which is the trailing string of the cell.
		/// </summary>
		public string Information { get; set; }

		/// <summary>
		/// Gets or sets a tap I Command to identifier the user tapped the cell.
		/// </summary>
		public ICommand Tapped { get; set; }

		/// <summary>
		/// Gets or sets a bool for the enabled flag of the current cell.
		/// </summary>
		public bool IsEnable { get; set; }

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
