using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using VelreBex.UnifiedView.DatabaseServer;
using VelreBex.UnifiedView.Model;

namespace VelreBex.UnifiedView
{
    /// <summary>
    /// Class encapsulating one view XML document. The view element carries the guid and
    /// schemaVersion attributes and holds name, connection (the database), cube, the headers, rows
    /// and columns axes with their subsets, the subset definitions and the expandMode, pathMode and
    /// zeroSuppression settings. A stored subset definition ("ST" + id) stands directly before the
    /// definition it belongs to, since SubsetDef finds it through PreviousNode.
    /// </summary>
    public sealed class UnifiedView : IUnifiedView
    {
        /// <summary>
        /// Path mode used when the view names none: paths of the form a\b\c.
        /// </summary>
        private const int DefaultPathMode = 2;

        private static readonly Dictionary<AxisType, XName> AxisKeys = new Dictionary<AxisType, XName>
        {
            { AxisType.Header, ViewCommon.HeadersKey },
            { AxisType.Row, ViewCommon.RowsKey },
            { AxisType.Column, ViewCommon.ColumnsKey }
        };

        private readonly XElement view;

        /// <summary>
        /// Creates the view from its XML.
        /// </summary>
        /// <param name="xml">The view XML.</param>
        public UnifiedView(string xml)
            : this(XDocument.Parse(xml).Root)
        {
        }

        /// <summary>
        /// Creates an empty view with a new guid: no database, cube or subsets yet.
        /// </summary>
        public UnifiedView()
            : this(new XElement(ViewCommon.ViewKey,
                new XAttribute(ViewCommon.SchemaVersionKey, ViewCommon.SchemaVersion),
                new XElement(ViewCommon.PathModeKey, DefaultPathMode)))
        {
            OverwriteGuid();
        }

        private UnifiedView(XElement xElement)
        {
            view = xElement;
            // Every axis element exists, so the Axis wrappers always have an element to work on.
            foreach (XName axisKey in AxisKeys.Values.Where(key => view.Element(key) == null))
            {
                view.Add(new XElement(axisKey));
            }
        }

        /// <inheritdoc />
        public string Guid
        {
            get => (string)view.Attribute(ViewCommon.GuidKey);
            set => view.SetAttributeValue(ViewCommon.GuidKey, value);
        }

        /// <summary>
        /// Gets or sets the name of the view; null removes it.
        /// </summary>
        public string Name
        {
            get => (string)view.Element(ViewCommon.NameKey);
            set => view.SetElementValue(ViewCommon.NameKey, value);
        }

        /// <inheritdoc />
        public string Database
        {
            get => (string)view.Element(ViewCommon.ConnectionKey);
            set => view.SetElementValue(ViewCommon.ConnectionKey, value);
        }

        /// <inheritdoc />
        public string Cube
        {
            get => (string)view.Element(ViewCommon.CubeKey);
            set => view.SetElementValue(ViewCommon.CubeKey, value);
        }

        /// <summary>
        /// Gets the path mode of the element paths in the view: 1 for [/a/b/c], 2 for a\b\c.
        /// </summary>
        public int PathMode => (int?)view.Element(ViewCommon.PathModeKey) ?? DefaultPathMode;

        /// <summary>
        /// Gets or sets the zero suppression of the view's rows and columns: 0 = none, 1 = rows and
        /// columns whose values are all empty are removed; null removes the setting.
        /// </summary>
        public int? ZeroSuppression
        {
            get => (int?)view.Element(ViewCommon.ZeroSuppressioKey);
            set => view.SetElementValue(ViewCommon.ZeroSuppressioKey, value);
        }

        /// <summary>
        /// Gets or sets the expand mode; a view without one reads as Manual.
        /// </summary>
        public ExpandMode ExpandMode
        {
            get => Enum.TryParse((string)view.Element(ViewCommon.ExpandModeKey), out ExpandMode mode) ? mode : ExpandMode.Manual;
            set => view.SetElementValue(ViewCommon.ExpandModeKey, value.ToString());
        }

        /// <summary>
        /// Gets the header axis.
        /// </summary>
        public Axis Headers => GetAxis(AxisType.Header);

        /// <summary>
        /// Gets the row axis.
        /// </summary>
        public Axis Rows => GetAxis(AxisType.Row);

        /// <summary>
        /// Gets the column axis.
        /// </summary>
        public Axis Columns => GetAxis(AxisType.Column);

        /// <summary>
        /// Subset definition of the subset at the given position on the axis; positions count the
        /// visible subsets only, as the axis levels of the executed view do. Null past the last one.
        /// </summary>
        public SubsetDef SubsetDefForAxisPosition(AxisType axis, int position)
        {
            return SubsetDefForId(GetAxis(axis).GetSubsetIdByPosition((uint)position));
        }

        /// <inheritdoc />
        public SubsetDef SubsetDefForId(string id)
        {
            XElement subsetDef = view.Elements(ViewCommon.SubsetDefKey)
                .FirstOrDefault(e => id != null && (string)e.Attribute(ViewCommon.IdKey) == id);
            return subsetDef != null ? new SubsetDef(subsetDef) : null;
        }

        /// <summary>
        /// Subset with the given id on any of the axes, or null.
        /// </summary>
        public Subset SubsetForId(string id)
        {
            return AxisKeys.Keys.Select(axis => GetAxis(axis).GetSubset(id)).FirstOrDefault(subset => subset != null);
        }

        /// <summary>
        /// Axis and position (among the visible subsets) showing the subset, or null when no axis
        /// shows it.
        /// </summary>
        public (AxisType Axis, int Subset)? AxisPositionOfSubset(string subsetId)
        {
            foreach (AxisType axis in AxisKeys.Keys)
            {
                // With false, GetSubsetPosition counts and finds visible subsets only.
                int position = GetAxis(axis).GetSubsetPosition(subsetId, false);
                if (position >= 0)
                {
                    return (axis, position);
                }
            }

            return null;
        }

        /// <summary>
        /// Toggles the element by one level; with expandCollapseAll a collapsed element is expanded
        /// through all levels below it and an expanded one is collapsed with all levels below it. An
        /// element taken in through an except clause is changed in that clause's subset definition,
        /// the one ExecuteView reads its drill state from.
        /// </summary>
        public Task ExpandCollapse(IDatabaseServer server, AxisElement axisElement, bool expandCollapseAll)
        {
            SubsetDef subsetDef = SubsetDefForId(axisElement.SubsetId);
            Except except = SubsetForId(axisElement.SubsetId)?.GetExcept(axisElement.Position);
            if (except != null)
            {
                subsetDef = SubsetDefForId(except.SubsetId);
            }

            if (!expandCollapseAll)
            {
                subsetDef.ExpandCollapse(axisElement.Path, PathMode);
            }
            else if (subsetDef.IsPathExpanded(axisElement.Path, PathMode) == ExpandState.Collapsed)
            {
                subsetDef.ExpandRoot(axisElement.Path, PathMode);
            }
            else
            {
                subsetDef.ExpandCollapse(axisElement.Path, PathMode, false);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public string ToXml(bool formatted = false)
        {
            return view.ToString(formatted ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Returns a deep copy of this view under the given guid; changes to either leave the other
        /// untouched.
        /// </summary>
        public UnifiedView GetCopy(string guid)
        {
            var copy = new UnifiedView(new XElement(view));
            copy.Guid = guid;
            return copy;
        }

        /// <summary>
        /// Gives the view the given guid, or a new one when none is given.
        /// </summary>
        public void OverwriteGuid(string guid = null)
        {
            Guid = guid ?? ViewCommon.GenerateGuid();
        }

        /// <summary>
        /// Swaps rows and columns, with their subsets and axis attributes. Both axes must hold
        /// subsets; otherwise nothing changes and false is returned.
        /// </summary>
        public bool Swap()
        {
            XElement rows = view.Element(ViewCommon.RowsKey);
            XElement columns = view.Element(ViewCommon.ColumnsKey);
            if (!rows.HasElements || !columns.HasElements)
            {
                return false;
            }

            rows.Name = ViewCommon.ColumnsKey;
            columns.Name = ViewCommon.RowsKey;
            return true;
        }

        /// <summary>
        /// Removes the subset definitions with the given id. A stored definition ("ST" + id) stays,
        /// so a definition added again for the id finds it.
        /// </summary>
        public void RemoveSubsetDefs(string subsetId)
        {
            view.Elements(ViewCommon.SubsetDefKey).Where(e => (string)e.Attribute(ViewCommon.IdKey) == subsetId).Remove();
        }

        /// <summary>
        /// Adds the subset definition, replacing one with the same id. It goes directly after its
        /// stored definition if the view has one, else after the last subset definition. A detached
        /// element is added itself, so the given SubsetDef keeps editing the view; one belonging to
        /// another document is copied.
        /// </summary>
        public void AddSubsetDefinition(SubsetDef subsetDef)
        {
            RemoveSubsetDefs(subsetDef.Id);
            XElement previous = SubsetDefForId(ViewCommon.StoredIdPrefix + subsetDef.Id)?.XElement
                ?? view.Elements(ViewCommon.SubsetDefKey).LastOrDefault();
            if (previous != null)
            {
                previous.AddAfterSelf(subsetDef.XElement);
            }
            else
            {
                view.Add(subsetDef.XElement);
            }
        }

        /// <summary>
        /// Restricts the result of the view to the given axis: the other grid axes (rows, columns)
        /// are switched to skip, the given one is not skipped.
        /// </summary>
        public void RestrictToAxis(AxisType axis)
        {
            Rows.SwitchSkip(axis != AxisType.Row);
            Columns.SwitchSkip(axis != AxisType.Column);
        }

        /// <summary>
        /// Gets the subsets of the axis.
        /// </summary>
        public List<Subset> GetSubsetListByAxisType(AxisType axis)
        {
            return GetAxis(axis).GetSubsets();
        }

        /// <summary>
        /// Sets how the subset is limited in the result: with or without zero suppression, shown or
        /// hidden.
        /// </summary>
        /// <param name="subset">The subset to limit.</param>
        /// <param name="zeroSuppression">Whether empty elements of the subset are suppressed.</param>
        /// <param name="visible">Whether the subset is shown.</param>
        public void LimitSubset(Subset subset, bool zeroSuppression, bool visible)
        {
            subset.ZeroSuppression = zeroSuppression ? 1 : 0;
            subset.Hidden = !visible;
        }

        private Axis GetAxis(AxisType axis)
        {
            return new Axis(view.Element(AxisKeys[axis]), axis);
        }
    }
}
