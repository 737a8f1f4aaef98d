using System.Collections.Generic;
using System.ComponentModel;
using VelreBex.Model.Item;
using Xamarin.Forms;

namespace ValsaNix.Models.Items
{
	/// <summary>
	/// Holds the item types offered when reorganizing items; the list may be null.
	/// </summary>
	public class ReorganizeItems : IReorganizeItems, INotifyPropertyChanged
	{
		public ReorganizeItems(IList<ItemType>? itemTypes)
		{
			ItemTypes = itemTypes;
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public IList<ItemType>? ItemTypes { get; private set; }
	}
}
