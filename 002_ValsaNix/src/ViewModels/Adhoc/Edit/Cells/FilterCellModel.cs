using System.ComponentModel;
using VelreBex.UnifiedView.Model;
using ValsaNix.ViewModels.Account;
using PropertyChanged;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValsaNix.ViewModels.Adhoc.Edit.Cells
{
	/// <summary>
	/// A view model for the adhoc filter axis element cell.
	/// </summary>
	public class FilterCellModel : ITableCellModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FilterCellModel"/> class.
		/// </summary>
		public FilterCellModel(AxisElement element)
		{
			// A null element throws on the next line.
			Element = element;
			// The drill button shows for every drill state except None. The flag is set once
			// here and does not follow later changes to the element.
			IsDrillButtonVisible = element.DrillState != AxisDrillState.None;
			// The name is copied once, so a later rename of the element does not reach this cell.
			Name = element.Name;
		}

		/// <summary>
		/// Gets the element from the UnifiedView (VelreBex).
		/// </summary>
		public AxisElement Element { get; private set; }

		/// <summary>
		/// Gets the name of the element.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// A bool which indicates that the filter element is selected.
		/// </summary>
		public bool IsSelected { get; set; } = false;

		/// <summary>
		/// Gets a bool which indicates that the drill button is visible or not, dependent on the <see cref="Element"/> property.
		/// </summary>
		public bool IsDrillButtonVisible { get; private set; }

		/// <summary>
		/// Gets or sets the media asset id of the check box icon.
		/// </summary>
		public ImageSource CheckBox { get; set; } = "AdhocUncheck";

		/// <summary>
		/// Gets or sets the media asset id of the drill button icon.
		/// </summary>
		public ImageSource DrillButton { get; set; } = "AdhocRightArrow";

		/// <summary>
		/// Gets or sets an I command for the drill action of the element.
		/// </summary>
		public ICommand Drill { get; set; }

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
