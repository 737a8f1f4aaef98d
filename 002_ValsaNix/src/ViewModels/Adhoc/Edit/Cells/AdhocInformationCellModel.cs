using System.ComponentModel;
using System.Windows.Input;
using ValsaNix.ViewModels.Account;
using PropertyChanged;

namespace ValsaNix.ViewModels.Adhoc.Edit.Cells
{
	/// <summary>
	/// A standard Table Section Cell Model which has a title as leading text and a
	/// normal body text as trailing information.
	/// </summary>
	public class AdhocInformationCellModel : ITappableTableCellModel
	{
		/// <summary>
		/// Gets or sets a tap event as I Command.
		/// </summary>
		public ICommand Tapped { get; set; }

		/// <summary>
		/// Gets or sets a string of a information cell title.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets a string of the informations. It represents the trailing
		/// information of the current cell.
		/// </summary>
		public string Information { get; set; }

		/// <summary>
		/// Gets or sets a flag which indicates whether the current cell is enabled.
		/// </summary>
		public bool IsEnable { get; set; }

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
