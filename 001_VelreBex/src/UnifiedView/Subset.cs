using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using VelreBex.Helper;

namespace VelreBex.UnifiedView
{
    /// <summary>
    /// Class providing methods to create a subset in axis
    /// </summary>
    public sealed class Subset : IDisposable
    {
        /// <summary>
        /// All state is kept in this element, so every setter writes straight into the XML the
        /// caller passed in.
        /// </summary>
        private XElement subset;

        /// <inheritdoc />
        public Subset(XElement xElement)
        {
            subset = xElement;
        }

        /// <inheritdoc />
        public Subset(string id)
            : this(new XElement(ViewCommon.SubsetKey, new XAttribute(ViewCommon.IdKey, id)))
        {
        }

        /// <inheritdoc />
        public Subset(string id, bool hidden, string parent)
            : this(id)
        {
            // Hidden is always written, so the attribute is present even when it is false.
            Hidden = hidden;

            // A null parent writes no attribute.
            if (parent != null)
            {
                Parent = parent;
            }
        }

        /// <summary>
        /// Gets the xml element.
        /// </summary>
        /// <value>
        /// Xml element.
        /// </value>
        public XElement XElement => subset;

        /// <summary>
        /// Gets the id of the subset.
        /// </summary>
        /// <value>
        /// Id of the subset.
        /// </value>
        public string Id => (string)subset.Attribute(ViewCommon.IdKey);

        /// <summary>
        /// Gets or sets value indicating whether the zero suppression has to be enabled.
        /// </summary>
        /// <value>
        /// 0 or 1.
        /// 0, if no zero suppression is required, 1 otherwise.
        /// </value>
        public int? ZeroSuppression
        {
            // Reads as 0 when the attribute is missing or false, so the getter never returns null.
            get => (subset.Attribute(ViewCommon.ZeroSuppressionKey)?.Value?.ToBoolean() ?? false) ? 1 : 0;
            // Setting null removes the attribute; other values are stored as their text.
            set => subset.SetAttributeValue(ViewCommon.ZeroSuppressionKey, value);
        }

        /// <summary>
        /// Gets or sets the id/path of the direct parent.
        /// </summary>
        /// <value>
        /// Id or path of the direct parent element
        /// </value>
        public string Parent
        {
            get => (string)subset.Attribute(ViewCommon.ParentKey);
            set => subset.SetAttributeValue(ViewCommon.ParentKey, value);
        }

        /// <summary>
        /// Gets or sets the specific cell references.
        /// </summary>
        /// <value>
        /// List of cell references...
        /// </value>
        public string CellRef
        {
            get => (string)subset.Attribute(ViewCommon.CellRefKey);
            set => subset.SetAttributeValue(ViewCommon.CellRefKey, value);
        }

        /// <summary>
        /// Gets or sets the value indicating whether the element should be hidden.
        /// </summary>
        /// <value>
        /// True if the element should be hidden, false otherwise.
        /// </value>
        public bool Hidden
        {
            get => (bool?)subset.Attribute(ViewCommon.HiddenKey) ?? false;
            set => subset.SetAttributeValue(ViewCommon.HiddenKey, value);
        }

        /// <summary>
        /// Gets or sets the specific rule that should be applied to this subset.
        /// </summary>
        /// <value>
        /// Specified rule to be applied.
        /// </value>
        public Rule Rule
        {
            get
            {
                // An empty rules element counts as no rule.
                if (subset.Elements(ViewCommon.RulesKey).Any() && !subset.Element(ViewCommon.RulesKey).IsEmpty)
                {
                    XElement xElement = subset.Element(ViewCommon.RulesKey)
                        .Elements(ViewCommon.RuleKey)
                        .FirstOrDefault();
                    // If rules has children but no rule element, a Rule is still built around
                    // null.
                    return new Rule(xElement);
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    // Setting a rule replaces the rules element content, so at most one rule is
                    // kept.
                    subset.SetElementValue(ViewCommon.RulesKey, string.Empty);
                    subset.Element(ViewCommon.RulesKey).Add(value.XElement);
                }
                else
                {
                    // A null value removes the rules element.
                    subset.SetElementValue(ViewCommon.RulesKey, value);
                }
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Any member used after Dispose throws, because the element is gone.
            subset = null;
        }

        /// <summary>
        /// Gets all excepts in this subset.
        /// </summary>
        /// <returns>
        /// List of all excepts.
        /// </returns>
        public IList<Except> GetExcepts()
        {
            return subset.Elements(ViewCommon.ExceptKey)
                .Select(e => new Except(e))
                .ToList();
        }

        /// <summary>
        /// Gets the ids of all excepted subsets in this subset.
        /// </summary>
        /// <returns>
        /// List of ids of all excepted subsets.
        /// </returns>
        public List<string> GetExceptIds()
        {
            return subset.Elements(ViewCommon.ExceptKey)
                .Select(e => (string)e.Element(ViewCommon.SubsetKey).Attribute(ViewCommon.IdKey))
                .ToList();
        }

        /// <summary>
        /// Gets the except with the given position in this subset.
        /// </summary>
        /// <param name="position">The position of the except to get.</param>
        /// <returns>
        /// The except with the given position if existing, else null.
        /// </returns>
        public Except GetExcept(string position)
        {
            XElement xElement = subset.Elements(ViewCommon.ExceptKey)
                .FirstOrDefault(e => (string)e.Element(ViewCommon.PositionKey) == position);

            if (xElement != null)
            {
                return new Except(xElement);
            }

            return null;
        }

        /// <summary>
        /// Adds an except with the given position and subset id to this subset.
        /// </summary>
        /// <param name="position">Position of the except to add.</param>
        /// <param name="id">Id of the subset to exclude at the given position.</param>
        public void AddExcept(string position, string id)
        {
            subset.Add(new Except(position, id).XElement);
        }

        /// <summary>
        /// Removes an except with the given position. 
        /// </summary>
        /// <remarks>If no position is given all existing excepts will be removed.</remarks>
        /// <param name="position">(Optional) The position of the except to remove.</param>
        public void RemoveExcepts(string position = null)
        {
            if (string.IsNullOrEmpty(position))
            {
                // Null and empty positions both remove every except.
                subset.Elements(ViewCommon.ExceptKey).Remove();
            }
            else
            {
                subset.Elements(ViewCommon.ExceptKey).Where(e => (string)e.Element(ViewCommon.PositionKey) == position).Remove();
            }
        }

        /// <summary>
        /// Determines whether this subset has an except with the given position.
        /// </summary>
        /// <param name="position">Position to search for.</param>
        /// <returns>
        ///   <c>true</c> if this subset has an except with the given position; otherwise, <c>false</c>.
        /// </returns>
        public bool HasExcept(string position)
        {
            // Duplicate positions make this false, even though GetExcept would still find the
            // first one.
            return subset.Elements(ViewCommon.ExceptKey).Count(e => (string)e.Element(ViewCommon.PositionKey) == position) == 1;
        }

        /// <summary>
        /// Determines whether this subset has an except with the given id.
        /// </summary>
        /// <param name="id">Id to search for.</param>
        /// <returns>
        ///   <c>true</c> if this subset has an except with the given id; otherwise, <c>false</c>.
        /// </returns>
        public bool HasExceptWithId(string id)
        {
            bool result = false;
            foreach (XElement e in subset.Elements(ViewCommon.ExceptKey))
            {
                // An except without a subset child or id attribute throws here.
                if (e.Element(ViewCommon.SubsetKey).Attribute(ViewCommon.IdKey).Value == id)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes an except with the given id from this subset.
        /// </summary>
        /// <param name="id">Id of the except to remove.</param>
        public void RemoveExceptsWithId(string id)
        {
            // Only the first match is removed, and the loop stops at once, so removing during the
            // enumeration does no harm.
            foreach (XElement e in subset.Elements(ViewCommon.ExceptKey))
            {
                if (e.Element(ViewCommon.SubsetKey).Attribute(ViewCommon.IdKey).Value == id)
                {
                    e.Remove();
                    break;
                }
            }
        }
    }
}
