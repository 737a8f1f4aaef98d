using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using VelreBex.Helper;
using VelreBex.UnifiedView.Model;

namespace VelreBex.UnifiedView
{
    /// <summary>
    /// Class representing the axis xml object of a unified grid.
    /// </summary>
    public sealed class Axis : IDisposable
    {
        private readonly AxisType type;
        private XElement axis;

        /// <summary>
        /// Initializes a new instance of the <see cref="Axis"/> class.
        /// </summary>
        /// <param name="xElemet">The XElement that represents the axis data.</param>
        /// <param name="axisType">The AxisType type of the axis. Can be a column, row or side axis.</param>
        
        public Axis(XElement xElemet, AxisType axisType)
        {
            axis = xElemet;
            type = axisType;
        }
        /// <summary>
        /// Gets the type of the Axis. The type can be the rows, the columns or the side axis.
        /// </summary>
        /// <value>
        /// AxisType enum value.
        /// </value>
        
        public AxisType Type { get { return type; } }

        /// <summary>
        /// Counts the subsets contained within the axis.
        /// </summary>
        /// <value>
        /// Number of the axis subsets.
        /// </value>
        
        public int Count { get { return axis.Nodes().Count(); } }

        /// <summary>
        /// Gets or sets a value indicating whether the axis should be inverted. Not applicable to the side axis (Side).
        /// </summary>
        /// <value>
        ///   <c>true</c> if the axis should be inverted; otherwise, <c>false</c>.
        /// </value>
        
        public bool ReverseOrder
        {
            // The Side axis always reads false and ignores writes. On other axes the attribute
            // must exist, since both the cast and SetValue fail when it is missing.
            get { return type != AxisType.Side && (bool)axis.Attribute(ViewCommon.ReverseOrderKey); }
            set { if (type != AxisType.Side) axis.Attribute(ViewCommon.ReverseOrderKey).SetValue(value); }
        }

        /// <summary>
        /// Gets or sets tha level of suppression of all zero values.
        /// </summary>
        /// <value>
        /// 0 = don't suppress at all,
        /// 1 = only of all values of the axis are to be deleted,
        /// 2 = once a zero value is found on the axis, the cells are removed
        /// </value>

        public int? ZeroSuppression
        {
            get
            {
                // An empty axis reads as 0. Otherwise it is 1 only when every subset's flag is
                // true, so this getter never returns 2 or null. Each subset must carry the
                // attribute, or reading Value throws.
                bool result = axis.Elements().Any();
                foreach (XElement subset in axis.Elements())
                {
                    result = result && StringHelper.ToBoolean(subset.Attribute(ViewCommon.ZeroSuppressionKey).Value);
                }
                return result ? 1 : 0;
            }
            set
            {
                foreach(XElement subset in axis.Elements())
                {
                    // A null value removes the attribute from every subset rather than writing an
                    // empty one.
                    subset.SetAttributeValue(ViewCommon.ZeroSuppressionKey, value);
                }
            }
        }

        /// <summary>
        /// Gets the axis subsets.
        /// </summary>
        /// <returns></returns>
        
        public List<Subset> GetSubsets() => axis.Elements().Select(e => new Subset(e)).ToList();

        /// <summary>
        /// Sets the axis subsets.
        /// </summary>
        /// <param name="value">The value.</param>
        
        public void SetSubsets(List<Subset> value)
        {
            axis.Elements().Remove();
            foreach (Subset subset in value)
            {
                // The old elements were detached above, so subsets taken from this axis are
                // re-attached as the same instances; an element that still has another parent is
                // added as a copy instead.
                axis.Add(subset.XElement);
            }
        }

        /// <summary>
        /// Gets the a copy of the axis subsets.
        /// </summary>
        /// <returns></returns>
        
        public List<Subset> GetSubsetsCopy() => axis.Elements().Select(e => new Subset(new XElement(e))).ToList();

        /// <summary>
        /// Adds a subset to the axis.
        /// </summary>
        /// <param name="xElement">The subset to add.</param>
        
        public void AddSubset(XElement xElement)
        {
            axis.Add(xElement);
        }

        /// <summary>
        /// Removes all subset from the axis.
        /// </summary>
        
        public void RemoveAllSubsets()
        {
            axis.Elements().Remove();
        }

        /// <summary>
        /// Switches the flag skip, which is applicable for the unified grids at the side axis.
        /// </summary>
        /// <param name="on">If set to <c>true</c>, the skip flag is turned on, otherwise it's turned off.</param>
        
        public void SwitchSkip(bool on)
        {
            if (on)
            {
                axis.SetAttributeValue(ViewCommon.SkipKey, on);
            }
            else
            {
                // Turning skip off deletes the attribute instead of writing false, and this does
                // nothing when it is absent.
                axis.Attributes(ViewCommon.SkipKey).Remove();
            }
        }

        /// <summary>
        /// Gets the subset position.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="ignoreHidden">if set to <c>true</c> ignores the hidden flag and counts hidden subsets as well, if set to <c>false</c> skips them.</param>
        /// <returns>The position of the subset with the <paramref name="id"/></returns>
        
        public int GetSubsetPosition(string id, bool ignoreHidden)
        {
            var position = 0;
            if(ignoreHidden)
            foreach (XElement subset in axis.Elements())
            {
                if ((string)subset.Attribute(ViewCommon.IdKey) == id)
                {
                    return position;
                }
                position++;
            }
            else
            {
                var hidden = false;
                foreach (XElement subset in axis.Elements())
                {
                    // A subset with no Hidden attribute is treated as visible.
                    hidden = (bool?) subset.Attribute(ViewCommon.HiddenKey) ?? false;
                    if (!hidden)
                    {
                        if ((string) subset.Attribute(ViewCommon.IdKey) == id)
                        {
                            return position;
                        }
                        position++;
                    }
                }
            }
            // -1 means no subset carries this id.
            return -1;
        }

        /// <summary>
        /// Gets the subset Id by position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// ignoring the hidden subsets.
        /// <returns></returns>
        
        public string GetSubsetIdByPosition(uint position)
        {
            var counter = 0U;
            var hidden = false;
            foreach (XElement subset in axis.Elements())
            {
                // Positions count only visible subsets, and a missing Hidden attribute counts as
                // visible. For A (hidden), B, C, position 0 gives B's id. Returns null when the
                // position is past the last visible subset.
                hidden = (bool?)subset.Attribute(ViewCommon.HiddenKey) ?? false;
                if (!hidden)
                {
                    if (counter == position)
                    {
                        return (string)subset.Attribute(ViewCommon.IdKey);
                    }
                    counter++;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the subset.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        
        public Subset GetSubset(string id)
        {
            foreach (XElement subset in axis.Elements())
            {
                // The first match wins when ids repeat. A null id matches the first subset that
                // has no Id attribute.
                if ((string)subset.Attribute(ViewCommon.IdKey) == id)
                {
                    return new Subset(subset);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the subset by position.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <returns></returns>
        
        public Subset GetSubsetByPosition(uint pos)
        {
            var subsetElements = axis.Elements().ToList();
            // Unlike GetSubsetIdByPosition, hidden subsets are counted here. A position past the
            // end throws ArgumentOutOfRangeException.
            return new Subset(subsetElements[(int)pos]);
        }

        /// <summary>
        /// Gets the first cell reference for the main column (type Col) only.
        /// </summary>
        /// <returns></returns>
        
        public string GetFirstCellRef()
        {
            // The first child node must be an element; a comment or text node there makes this
            // cast throw. An empty axis yields null.
            var firstSubset = (XElement)axis.FirstNode;
            return firstSubset != null
                ? (string) firstSubset.Attribute(ViewCommon.CellRefKey)
                : null;
        }

        /// <summary>
        /// Removes the excepts from all the axis subsets.
        /// </summary>
        
        public void RemoveExcepts()
        {
            var subsets = GetSubsets();
            foreach (Subset subset in subsets)
            {
                subset.RemoveExcepts(null);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        
        public void Dispose()
        {
            // This only drops the reference; any later member call throws NullReferenceException.
            axis = null;
        }
    }
}
