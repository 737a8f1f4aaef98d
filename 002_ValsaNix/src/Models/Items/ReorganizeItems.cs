using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VelreBex.Model.Item;
using VelreBex.Server;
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

		/// <summary>
		/// Wraps each item, in the given order, for display; folders count the items of <see cref="ItemTypes"/> in them.
		/// </summary>
		public IEnumerable<IItemWrapper> GetList(IEnumerable<Base> itemList, IRemoteServer server)
		{
			return itemList.Select(item => new ItemWrapper<Base>(server, item, ItemTypes)).ToList();
		}
	}
}
