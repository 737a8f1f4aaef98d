using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// A folder of the item tree; the list root is a group too.
    /// </summary>
    public class Group : Base
    {
        public Group() : base(ItemType.Group)
        {
        }

        /// <summary>
        /// The items directly inside this group, nested groups included.
        /// </summary>
        public List<Base> Elements { get; set; } = new List<Base>();

        /// <summary>
        /// The stored views the server lists beside the elements (root only).
        /// </summary>
        public List<StoredView> StoredViews { get; set; }

        /// <summary>
        /// This group followed by every item below it, depth first, so a parent is found by
        /// <see cref="Base.ParentGroupId"/> whether it is this group or a nested one.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Base> AllElements
        {
            get
            {
                yield return this;
                foreach (var element in this.Elements ?? Enumerable.Empty<Base>())
                {
                    if (element is Group group)
                    {
                        foreach (var child in group.AllElements)
                        {
                            yield return child;
                        }
                    }
                    else
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the given items to <see cref="Elements"/>.
        /// </summary>
        public void AddElements(IEnumerable<Base> elements)
        {
            if (this.Elements == null)
            {
                this.Elements = new List<Base>();
            }

            this.Elements.AddRange(elements);
        }

        /// <summary>
        /// Applies the condition to each direct element and returns the results in order. With
        /// <paramref name="breakOnFirst"/> it stops at the first non-null result and returns only
        /// the non-null results.
        /// </summary>
        public IEnumerable<T> InvokeCondition<T>(Func<Base, T> condition, bool breakOnFirst = false)
        {
            var results = new List<T>();
            foreach (var element in this.Elements ?? Enumerable.Empty<Base>())
            {
                var result = condition(element);
                results.Add(result);
                if (breakOnFirst && result != null)
                {
                    return results.Where(r => r != null).ToList();
                }
            }

            return results;
        }
    }
}
