/*
 * Covers two parts of the ad hoc edit code. One is EditViewModel, which holds a detail per
 * identifier and reports each change to observers as an old and new pair. The other is
 * ObservableRangeCollection, whose range methods batch their notifications. The first test records
 * every pair an observer receives and checks the order and identity of those details. The second
 * test records each collection change and property change.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ValsaNix.ViewModels.Adhoc.Edit;
using VelreBex.Server;
using Xunit;

namespace Tests.App
{
    public class AdhocEditTests
    {
        [Fact]
        public void DetailObserversGetTheOldAndTheNewDetail()
        {
            // No remote server is given; every step below works on local details only.
            var editViewModel = new EditViewModel((IRemoteServer)null);
            var seen = new List<(Detail Old, Detail Latest)>();
            // One observer watches both identifiers and records each call in order, so seen[n] is
            // the n-th change across either identifier.
            editViewModel.Add(1, new List<Detail.Identifier> { Detail.Identifier.ZeroSupression, Detail.Identifier.StoredViews }, (old, latest) => seen.Add((old, latest)));

            // The property goes through the detail.
            editViewModel.ZeroSuppression = true;
            Assert.Null(seen[0].Old.Value);
            Assert.Equal(true, seen[0].Latest.Value);
            // The latest detail handed out is the very object now held in Details.
            Assert.Same(seen[0].Latest, editViewModel.Details[Detail.Identifier.ZeroSupression]);

            // An update works on a copy, so the old detail keeps its value.
            var storedViews = new List<object>();
            // The function changes the detail it is given. The old detail in seen[1] still has a
            // null value, so what it receives must be a copy.
            editViewModel.Update(Detail.Identifier.StoredViews, detail =>
            {
                detail.Value = storedViews;
                return detail;
            });
            Assert.Null(seen[1].Old.Value);
            Assert.Same(storedViews, seen[1].Latest.Value);

            // A replaced detail is handed on as is, after the one it replaces.
            var replacement = new Detail("storedViews", State.Loading);
            editViewModel.Update(replacement, Detail.Identifier.StoredViews);
            // Updating with a ready-made detail is a third call, not a merge into the second.
            Assert.Equal(3, seen.Count);
            // The old detail of the third call is the same object as the latest detail of the
            // second, so the observer sees an unbroken chain.
            Assert.Same(seen[1].Latest, seen[2].Old);
            Assert.Same(replacement, seen[2].Latest);

            // The edit view model's own observer carries a detail change back to its property.
            editViewModel.Update(Detail.Identifier.ZeroSupression, detail =>
            {
                detail.Value = false;
                return detail;
            });
            // Setting the detail to false is expected to flip the property back without touching
            // the property itself.
            Assert.False(editViewModel.ZeroSuppression);
        }

        [Fact]
        public void RangeChangesRaiseOneCollectionChangeEach()
        {
            var collection = new ObservableRangeCollection<string> { "a", "d" };
            var changes = new List<NotifyCollectionChangedEventArgs>();
            var properties = new List<string>();
            collection.CollectionChanged += (sender, args) => changes.Add(args);
            ((INotifyPropertyChanged)collection).PropertyChanged += (sender, args) => properties.Add(args.PropertyName);

            // Inserting at index 1 gives a, b, c, d. The add that follows puts e and f at index 4,
            // giving a, b, c, d, e, f.
            collection.InsertRange(1, new[] { "b", "c" });
            collection.AddRange(new[] { "e", "f" });
            // Removes b and e and ignores the absent x, leaving a, c, d, f, and raises one Reset
            // rather than one event per item.
            collection.RemoveRange(new[] { "b", "e", "x" });
            // An empty add and a remove of only absent items change nothing and are expected to
            // raise no events.
            collection.AddRange(new string[0]);
            collection.RemoveRange(new[] { "x" });

            Assert.Equal(new[] { "a", "c", "d", "f" }, collection);
            Assert.Equal(3, changes.Count);
            Assert.Equal((NotifyCollectionChangedAction.Add, 1, "b,c"), (changes[0].Action, changes[0].NewStartingIndex, string.Join(",", changes[0].NewItems.Cast<string>())));
            Assert.Equal((NotifyCollectionChangedAction.Add, 4, "e,f"), (changes[1].Action, changes[1].NewStartingIndex, string.Join(",", changes[1].NewItems.Cast<string>())));
            Assert.Equal(NotifyCollectionChangedAction.Reset, changes[2].Action);
            // Each of the three real changes raises Count and then Item[], one time apiece.
            Assert.Equal(new[] { "Count", "Item[]", "Count", "Item[]", "Count", "Item[]" }, properties);
        }
    }
}
