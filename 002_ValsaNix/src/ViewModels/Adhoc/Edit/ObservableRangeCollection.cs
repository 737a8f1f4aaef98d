using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// An observable collection that adds, inserts and removes several items with one change
    /// notification.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds the items at the end.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            InsertRange(Count, items);
        }

        /// <summary>
        /// Inserts the items at the given index, in their order.
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> items)
        {
            CheckReentrancy();
            var added = items.ToList();
            if (added.Count == 0)
            {
                return;
            }

            for (var i = 0; i < added.Count; i++)
            {
                Items.Insert(index + i, added[i]);
            }

            OnPropertyChanged(EventArgsCache.CountPropertyChanged);
            OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, index));
        }

        /// <summary>
        /// Removes the first occurrence of each item; the removed items need not be next to each
        /// other, so the change is announced as a reset.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            var removed = false;
            foreach (var item in items.ToList())
            {
                removed |= Items.Remove(item);
            }

            if (!removed)
            {
                return;
            }

            OnPropertyChanged(EventArgsCache.CountPropertyChanged);
            OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
            OnCollectionChanged(EventArgsCache.ResetCollectionChanged);
        }
    }
}
