/*
 * Holds single, read-only event argument instances for count, indexer and reset notifications,
 * which can be reused for every such notification instead of allocating new ones.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
	/// <summary>
	/// Caches frequently used event arguments for collection change notifications.
	/// </summary>
	internal static class EventArgsCache
	{
		internal static readonly PropertyChangedEventArgs CountPropertyChanged = new PropertyChangedEventArgs("Count");
		/// <summary>
		/// "Item[]" is the property name bindings use to signal that indexer values changed.
		/// </summary>
		internal static readonly PropertyChangedEventArgs IndexerPropertyChanged = new PropertyChangedEventArgs("Item[]");
		/// <summary>
		/// A reset carries no item lists or indexes, so one shared instance fits every reset.
		/// </summary>
		internal static readonly NotifyCollectionChangedEventArgs ResetCollectionChanged = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
	}
}
