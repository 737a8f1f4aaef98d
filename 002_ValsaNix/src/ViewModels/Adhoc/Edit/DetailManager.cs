using System;
using System.Collections.Generic;
using System.Linq;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// Keeps the details of an edited view and tells the observers of a detail about each change,
    /// with the detail before and after it.
    /// </summary>
    public class DetailManager
    {
        /// <summary>
        /// Gets or sets the current details.
        /// </summary>
        public Dictionary<Detail.Identifier, Detail> Details { get; set; } = new Dictionary<Detail.Identifier, Detail>();

        /// <summary>
        /// Gets or sets the observers of each detail, grouped under the key of whoever added them.
        /// </summary>
        public Dictionary<Detail.Identifier, IDictionary<int, IList<Action<Detail, Detail>>>> DetailObservers { get; set; } = new Dictionary<Detail.Identifier, IDictionary<int, IList<Action<Detail, Detail>>>>();

        /// <summary>
        /// Adds an observer of one detail under the given key.
        /// </summary>
        public void Add(int key, Detail.Identifier identifier, Action<Detail, Detail> observer)
        {
            if (!DetailObservers.TryGetValue(identifier, out var observersByKey))
            {
                observersByKey = new Dictionary<int, IList<Action<Detail, Detail>>>();
                DetailObservers[identifier] = observersByKey;
            }

            if (!observersByKey.TryGetValue(key, out var observers))
            {
                observers = new List<Action<Detail, Detail>>();
                observersByKey[key] = observers;
            }

            observers.Add(observer);
        }

        /// <summary>
        /// Adds an observer of several details under the given key.
        /// </summary>
        public void Add(int key, IList<Detail.Identifier> identifiers, Action<Detail, Detail> observer)
        {
            foreach (var identifier in identifiers)
            {
                Add(key, identifier, observer);
            }
        }

        /// <summary>
        /// Replaces a detail and notifies its observers.
        /// </summary>
        public void Update(Detail detail, Detail.Identifier identifier)
        {
            Details.TryGetValue(identifier, out var old);
            Details[identifier] = detail;
            Notify(identifier, old, detail);
        }

        /// <summary>
        /// Changes a detail through the given function and notifies its observers. The function
        /// gets a copy of the current detail (a new one if there is none), so the old detail the
        /// observers see stays as it was.
        /// </summary>
        public void Update(Detail.Identifier identifier, Func<Detail, Detail> update)
        {
            Details.TryGetValue(identifier, out var old);
            Update(update(old?.Copy() ?? new Detail()), identifier);
        }

        private void Notify(Detail.Identifier identifier, Detail old, Detail latest)
        {
            if (!DetailObservers.TryGetValue(identifier, out var observersByKey))
            {
                return;
            }

            // Observers may update details and add observers while they run, so a snapshot is
            // walked.
            foreach (var observer in observersByKey.Values.SelectMany(observers => observers).ToList())
            {
                observer(old, latest);
            }
        }
    }
}
