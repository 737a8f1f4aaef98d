/*
 * Holds the editable layout of an ad hoc view: one subset per dimension, grouped by axis (Header,
 * Column, Row), with a definition and selected filter paths for each subset. The index-based
 * constructor puts every dimension in the Header axis, keyed by its index as a string.
 * MoveDimensionTo then shifts subsets between Header and the Column or Row axis. Filter selections
 * arrive through FilterPathChangeNotifier, which stores the paths and clears that subset's
 * structurals. UpdateView writes the grouping back into a UnifiedView, recomputing cell
 * references, parent chains, sum rules and definitions through ModifySubsetDef, with
 * GetCellReference turning zero-based column indexes into letters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValsaNix.Extensions;

using VelreBex.UnifiedView;

using Splat;
using VelreBex.UnifiedView.Model;
using System.Xml.Linq;

namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// The dictionaries share string keys: each key is a subset id, which the index constructor
    /// sets to the dimension's position. This is how DimensionDic, SubsetDefs and FilterPaths
    /// entries line up with subsets.
    /// </summary>
    public class DimensionSet : IEnableLogger
    {
        /// <summary>
        /// Chains to the parameterless constructor first, because the loop indexes
        /// SubsetGroup[AxisType.Header], which only exists after InitializeSubSetGroupDictionary
        /// has run.
        /// </summary>
        public DimensionSet(IList<Dimension> dimensions):this()
        {
            for (int i = 0; i < dimensions.Count; i++)
            {
                // Each index is used once, so keys never collide; ids must stay numeric because
                // MoveDimensionTo sorts headers with int.Parse.
                this.DimensionDic.Add(i.ToString(), dimensions[i]);
                Subset subset = new Subset(i.ToString(), false, null);
                // Header cells sit on row 6 starting at column C: for i = 0, GetCellReference(2)
                // is "C", giving "$C$6"; i = 1 gives "$D$6".
                subset.CellRef = "$" + GetCellReference(i + 2) + "$6";
                SubsetGroup[AxisType.Header].Add(subset);
                SubsetDef subsetDef = new SubsetDef(i.ToString(), i, false);
                subsetDef.Sorting = ViewCommon.SortingFilter(0, SortingFilterType.HeaderSortingFilter);
                SubsetDefs.Add(i.ToString(), subsetDef);
            }
        }

        public IDictionary<string, Dimension> DimensionDic { get; private set; } = new Dictionary<string, Dimension>();

        /// <summary>
        /// Maps a subset id to the member paths picked in its filter; FilterPathsChanged stores the
        /// passed set itself, so later changes to that set show up here.
        /// </summary>
        public IDictionary<string, HashSet<string>> FilterPaths { get; private set; } = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// The per-axis lists are created by InitializeSubSetGroupDictionary, so any code indexing
        /// an axis relies on the parameterless constructor having run.
        /// </summary>
        public IDictionary<AxisType, IList<Subset>> SubsetGroup { get; private set; } = new Dictionary<AxisType, IList<Subset>>();

        public IDictionary<string, SubsetDef> SubsetDefs { get; private set; } = new Dictionary<string, SubsetDef>();

        public DimensionsetType Type { get; set; } = DimensionsetType.ColRow;

        public DimensionSet(VelreBex.UnifiedView.UnifiedView view, IList<Dimension> dimensions)
        {

        }

        public DimensionSet()
        {
            InitializeSubSetGroupDictionary();
            // Binding here means this constructor always leaves a notifier in place. It writes
            // through this instance's FilterPaths property, so it still reaches a dictionary
            // swapped in later, as GetCopy does.
            FilterPathChangeNotifier = FilterPathsChanged;
        }

        public Action<string, HashSet<string>> FilterPathChangeNotifier { get; private set; }

        /// <summary>
        /// Optional callback that receives the subset id and the new path count each time
        /// FilterPathsChanged runs; it may be null.
        /// </summary>
        public Action<string, int> UpdateFilterCount { get; set; }

        static char[] alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        /// <summary>
        /// Converts a zero-based column index to letters recursively. Below 26 it is one letter (0
        /// is A, 25 is Z); otherwise the quotient minus one picks the leading part and the
        /// remainder the last letter. So 26 gives "AA", 27 gives "AB" and 52 gives "BA". A negative
        /// index makes ElementAt throw.
        /// </summary>
        public static string GetCellReference(int coloumn)
        {
            if (coloumn < alphabet.Length)
            {
                return alphabet.ElementAt(coloumn).ToString();
            }
            int rowChar = coloumn / alphabet.Length - 1;
            string lastChar = alphabet.ElementAt(coloumn % alphabet.Length).ToString();
            return GetCellReference(rowChar) + lastChar;
        }
        /// <summary>
        /// Recomputes cell references of the subsets already in the view from the sizes in
        /// viewData; nothing is changed unless the view is a UnifiedView instance.
        /// </summary>
        public static void UpdateColRowAreaCellReferences(IUnifiedView unifiedView, ViewData viewData)
        {
            try
            {
                List<Subset> columnSubsets = (unifiedView as UnifiedView)?.Columns.GetSubsets();
                List<Subset> rowSubsets = (unifiedView as UnifiedView)?.Rows.GetSubsets();
                if (columnSubsets != null)
                {
                    for (int i = 0; i < columnSubsets.Count; i++)
                    {
                        Subset item = columnSubsets[i];
                        // Each column subset spans one row, 9 + i, from the column just after the
                        // row-header columns to the last data column. With 2 row dimensions and 3
                        // members in Columns[0], that is "$D$9:$F$9".
                        item.CellRef = $"${GetCellReference(1 + viewData.Rows.Count)}${9 + i}:" + $"${GetCellReference(viewData.Rows.Count + viewData.Columns[i].Count)}${9 + i}";
                    }
                }
                if (rowSubsets != null)
                {
                    for (int j = 0; j < rowSubsets.Count; j++)
                    {
                        Subset item = rowSubsets[j];
                        // Each row subset occupies column 1 + j and runs down from row 10 + column
                        // count, one row per member. With one column dimension and 4 members in
                        // Rows[0], j = 0 gives "$B$11:$B$14".
                        item.CellRef = $"${GetCellReference(1 + j)}${10 + viewData.Columns.Count}:" + $"${GetCellReference(1 + j)}${10 + viewData.Columns.Count + viewData.Rows[j].Count - 1}";
                    }
                }
                List<Subset> headerSubsets = (unifiedView as UnifiedView)?.Headers.GetSubsets();
                // Headers are renumbered only when the first one sits at "$D$6", one column right
                // of the "$C$6" start used elsewhere; they are then reset to C, D, E and so on.
                if (headerSubsets != null && headerSubsets.Count>0 && headerSubsets[0].CellRef.Equals("$" + GetCellReference(3) + "$6")) {
                    for (int k = 0; k < headerSubsets.Count; k++)
                    {
                        Subset item = headerSubsets[k];
                        item.CellRef = "$" + GetCellReference(k + 2) + "$6";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as viewData holding fewer column or row entries than the
                // view has subsets, is logged as a warning and swallowed. References already
                // written stay changed.
                LogHost.Default.Warn("DimensionSet UpdateColRowAreaCellReferences: " + ex.Message);
            }
        }

        /// <summary>
        /// With select true, the subset moves from Header to the end of the given axis unless that
        /// axis already holds it; First throws if the id is not in Header. With select false, a
        /// subset found in the axis goes back to Header.
        /// </summary>
        public void MoveDimensionTo(AxisType axis, string subsetID, bool select)
        {
            if (select)
            {
                if (!SubsetGroup[axis].Any((Subset subset) => subset.Id.Equals(subsetID)))
                {
                    Subset selectedSubset = SubsetGroup[AxisType.Header].Where((Subset subset) => subset.Id == subsetID).First();
                    SubsetGroup[axis].Add(selectedSubset);
                    SubsetGroup[AxisType.Header].Remove(selectedSubset);
                }
            }
            else if (SubsetGroup[axis].Any((Subset subset) => subset.Id.Equals(subsetID)))
            {
                Subset movedSubset = SubsetGroup[axis].Where((Subset subset) => subset.Id == subsetID).First();
                SubsetGroup[AxisType.Header].Add(movedSubset);
                // Sorting by numeric id restores the headers to their original dimension order.
                // This replaces the Header list with a new List instance, so holders of the old
                // list no longer see changes.
                SubsetGroup[AxisType.Header] = SubsetGroup[AxisType.Header].OrderBy((Subset subset) => int.Parse(subset.Id)).ToList();
                SubsetGroup[axis].Remove(movedSubset);
            }
        }
        /// <summary>
        /// Searches all axes for the id; an unknown id reads as not hidden, and
        /// ChangeSubsetHideState ignores it.
        /// </summary>
        public bool IsSubsetHidden(string subsetId)
        {
            Subset subsetById = GetSubsetById(subsetId);
            if (subsetById != null)
            {
                return subsetById.Hidden;
            }
            return false;
        }
        public void ChangeSubsetHideState(string subsetId, bool state)
        {
            Subset subsetById = GetSubsetById(subsetId);
            if (subsetById != null)
            {
                subsetById.Hidden = state;
            }
        }

        /// <summary>
        /// Keeps only the filter paths of the first column and first row subsets and drops every
        /// other entry, including header filters. This runs only when Type is not Filter.
        /// </summary>
        public void ClearFilterPaths()
        {
            // FirstOrDefault yields null for an empty axis, and ClearHeaderFilterPaths skips a
            // null subset, so only existing subsets keep their paths.
            Subset columnSubset = SubsetGroup[AxisType.Column].FirstOrDefault();
            Subset rowSubset = SubsetGroup[AxisType.Row].FirstOrDefault();
            if (Type != DimensionsetType.Filter)
            {
                ClearHeaderFilterPaths(columnSubset, rowSubset);
            }
        }

        /// <summary>
        /// Replaces every header, column and row subset of the given view with the ones in
        /// SubsetGroup, changing that same view object and returning it.
        /// </summary>
        public UnifiedView UpdateView(UnifiedView view)
        {
            // Each definition is removed before its axis is emptied, so no definition outlives the
            // subsets being replaced.
            foreach (Subset subset in view.Headers.GetSubsets())
            {
                view.RemoveSubsetDefs(subset.Id);
            }
            view.Headers.RemoveAllSubsets();
            foreach (Subset subset in view.Columns.GetSubsets())
            {
                view.RemoveSubsetDefs(subset.Id);
            }
            view.Columns.RemoveAllSubsets();
            foreach (Subset subset in view.Rows.GetSubsets())
            {
                view.RemoveSubsetDefs(subset.Id);
            }
            view.Rows.RemoveAllSubsets();
            // Subsets are re-added in the order of each axis list, so list position decides the
            // cell references and the header parent chain.
            SubsetGroup.ForEach<KeyValuePair<AxisType, IList<Subset>>>(delegate (KeyValuePair<AxisType, IList<Subset>> subsetsInAxises)
            {
                for (int i = 0; i < subsetsInAxises.Value.Count(); i++)
                {
                    Subset item = subsetsInAxises.Value[i];
                    SubsetDef subsetDef;
                    if (subsetsInAxises.Key == AxisType.Header)
                    {
                        item.CellRef = "$" + GetCellReference(i + 2) + "$6";
                      
                        // A header with more than one selected path gets a Sum rule over those
                        // paths, named "Sum <dimension name>". ModifySubsetDef uses the same name
                        // in the header's basic, so the two must stay in step. One path or none
                        // clears the rule.
                        if (this.FilterPaths.ContainsKey(item.Id) && this.FilterPaths[item.Id].Count > 1)
                        {
                            HashSet<string> filterPaths = this.FilterPaths[item.Id];
                            Dimension dimension = this.DimensionDic[item.Id];
                            item.Rule = new Rule("Sum " + dimension.Name, CalMemberFunctionTypes.Sum, filterPaths.ToList<string>());
                        }
                        else
                        {
                            item.Rule = null;
                        }
                    }
                    else
                    {
                        if (subsetsInAxises.Key == AxisType.Column)
                        {
                            // Column subsets share the column just past the row-header area, one
                            // per row from row 9 down: with two row subsets, i = 0 and 1 give
                            // "$D$9" and "$D$10". An empty Row list counts as 0; the fallback of 1
                            // applies only when the list is missing or null.
                            int rowCount = (!this.SubsetGroup.ContainsKey(AxisType.Row)) ? 1 : (this.SubsetGroup[AxisType.Row]?.Count ?? 1);
                            item.CellRef = string.Format("${0}${1}", GetCellReference(1 + rowCount), 9 + i);
                        }
                        else if (subsetsInAxises.Key == AxisType.Row)
                        {
                            int columnCount = (!this.SubsetGroup.ContainsKey(AxisType.Column)) ? 1 : (this.SubsetGroup[AxisType.Column]?.Count ?? 1);
                            // Row subsets sit side by side on row 10 + column count, starting at
                            // column B: with one column subset they get "$B$11", "$C$11" and so
                            // on.
                            item.CellRef = string.Format("${0}${1}", GetCellReference(1 + i), 10 + columnCount);
                        }
                        item.Rule = null;
                    }
                    // Each header after the first gets the previous header's id as its parent,
                    // which chains the headers. Any other subset that has a parent, including the
                    // first header, has its parent attribute removed from the XElement.
                    if (subsetsInAxises.Key == AxisType.Header && i > 0)
                    {
                        item.Parent = subsetsInAxises.Value[i - 1].Id;
                    }
                    else if (item.Parent != null)
                    {
                        item.XElement.Attribute(ViewCommon.ParentKey).Remove();
                    }
                    AxisType key = subsetsInAxises.Key;
                    // Column and Row add the subset to the matching view axis and register the
                    // definition rebuilt by ModifySubsetDef; default does the same for Header and
                    // ignores any other axis.
                    switch (key)
                    {
                        case AxisType.Row:
                            view.Rows.AddSubset(item.XElement);
                            subsetDef = this.ModifySubsetDef(AxisType.Row, item.Id);
                            view.AddSubsetDefinition(subsetDef);
                            break;
                        default:
                            if (key == AxisType.Header)
                            {
                                view.Headers.AddSubset(item.XElement);
                                subsetDef = this.ModifySubsetDef(AxisType.Header, item.Id);
                                view.AddSubsetDefinition(subsetDef);
                            }
                            break;
                        case AxisType.Column:
                            view.Columns.AddSubset(item.XElement);
                            subsetDef = this.ModifySubsetDef(AxisType.Column, item.Id);
                            view.AddSubsetDefinition(subsetDef);
                            break;
                    }
                }
            });
            return view;
        }

        /// <summary>
        /// Builds a deep copy of the passed set, not of this instance. Dimensions keep only Id,
        /// Name and HasGeoInformation, path sets are new HashSets, and definitions come from
        /// SubsetDef.GetCopy.
        /// </summary>
        public DimensionSet GetCopy(DimensionSet dimensionSet)
        {
            IDictionary<string, Dimension> dimensionDic = new Dictionary<string, Dimension>();
            dimensionSet.DimensionDic.ForEach<KeyValuePair<string, Dimension>>(delegate (KeyValuePair<string, Dimension> dimKeyValue)
            {
                Dimension value = new Dimension
                {
                    Id = dimKeyValue.Value.Id,
                    Name = dimKeyValue.Value.Name,
                    HasGeoInformation = dimKeyValue.Value.HasGeoInformation
                };
                dimensionDic.Add(dimKeyValue.Key, value);
            });
            IDictionary<string, HashSet<string>> filterPathsDic = new Dictionary<string, HashSet<string>>();
            dimensionSet.FilterPaths.ForEach<KeyValuePair<string, HashSet<string>>>(delegate (KeyValuePair<string, HashSet<string>> filterPathKeyValue)
            {
                HashSet<string> value = new HashSet<string>(filterPathKeyValue.Value);
                filterPathsDic.Add(filterPathKeyValue.Key, value);
            });
            IDictionary<AxisType, IList<Subset>> subsetGroupDic = new Dictionary<AxisType, IList<Subset>>();
            dimensionSet.SubsetGroup.ForEach<KeyValuePair<AxisType, IList<Subset>>>(delegate (KeyValuePair<AxisType, IList<Subset>> subsetGroupKeyValue)
            {
                List<Subset> subsetList = new List<Subset>();
                subsetGroupKeyValue.Value.ForEach(delegate (Subset subset)
                {
                    // Subset copies wrap their own clone of the source XElement, so XML edits
                    // made through the copy stay out of the original.
                    subsetList.Add(new Subset(new XElement(subset.XElement)));
                });
                subsetGroupDic.Add(subsetGroupKeyValue.Key, subsetList);
            });
            IDictionary<string, SubsetDef> subsetDefsDic = new Dictionary<string, SubsetDef>();
            dimensionSet.SubsetDefs.ForEach<KeyValuePair<string, SubsetDef>>(delegate (KeyValuePair<string, SubsetDef> subsetDefKeyValue)
            {
                SubsetDef subsetDef = subsetDefKeyValue.Value.GetCopy(subsetDefKeyValue.Value.Id);
                subsetDefsDic.Add(subsetDefKeyValue.Key, subsetDef);
            });
            // The parameterless constructor runs first, and its empty dictionaries are then
            // replaced. Type starts at its default and UpdateFilterCount is unset, since neither
            // is copied.
            return new DimensionSet
            {
                DimensionDic = dimensionDic,
                FilterPaths = filterPathsDic,
                SubsetGroup = subsetGroupDic,
                SubsetDefs = subsetDefsDic
            };
        }

        void InitializeSubSetGroupDictionary()
        {
            SubsetGroup.Add(AxisType.Header, new List<Subset>());
            SubsetGroup.Add(AxisType.Column, new List<Subset>());
            SubsetGroup.Add(AxisType.Row, new List<Subset>());
        }
        /// <summary>
        /// Stores the paths, reports their count, then removes the definition's structurals.
        /// ModifySubsetDef keeps any existing structurals for column and row subsets, so clearing
        /// them here lets it rebuild them from the new paths. The id must be in SubsetDefs, or the
        /// indexer throws.
        /// </summary>
        void FilterPathsChanged(string subsetId, HashSet<string> filterpaths)
        {
            FilterPaths[subsetId] = filterpaths;
            UpdateFilterCount?.Invoke(subsetId, filterpaths.Count());
            SubsetDef subsetDef = SubsetDefs[subsetId];
            subsetDef.RemoveStructurals();
        }
        Subset GetSubsetById(string subsetId)
        {
            return SubsetGroup.SelectMany(keyValue => keyValue.Value).FirstOrDefault(s => s.Id.Equals(subsetId));
        }
        /// <summary>
        /// Entries to keep go into a new dictionary before Clear runs, because Clear empties the
        /// old dictionary object itself. Holders of that object see it empty, while the kept
        /// HashSets are shared with the new dictionary.
        /// </summary>
        void ClearHeaderFilterPaths(Subset colSubset, Subset rowSubset)
        {
            IDictionary<string, HashSet<string>> dictionary = new Dictionary<string, HashSet<string>>();
            if (colSubset is Subset && FilterPaths.ContainsKey(colSubset.Id))
            {
                dictionary.Add(colSubset.Id, FilterPaths[colSubset.Id]);
            }
            if (rowSubset is Subset && FilterPaths.ContainsKey(rowSubset.Id))
            {
                dictionary.Add(rowSubset.Id, FilterPaths[rowSubset.Id]);
            }
            FilterPaths.Clear();
            FilterPaths = dictionary;
        }
        /// <summary>
        /// Rewrites the stored definition for the subset's target axis and returns it; SubsetDefs
        /// must contain the id.
        /// </summary>
        SubsetDef ModifySubsetDef(AxisType axis, string subsetId)
        {
            SubsetDef subsetDef = SubsetDefs[subsetId];
            switch (axis)
            {
                case AxisType.Header:
                    {
                        // Headers always drop their structurals and use one basic instead. With
                        // two or more paths it is the "Sum <name>;3" aggregate named as in
                        // UpdateView, and with exactly one it is that path plus ";3". With none
                        // there is no basic, and the default structural is added once.
                        subsetDef.Sorting = ViewCommon.SortingFilter(2, SortingFilterType.HeaderSortingFilter);
                        subsetDef.RemoveStructurals();
                        if (FilterPaths.ContainsKey(subsetId) && FilterPaths[subsetId].Count > 1)
                        {
                            Dimension dimension = DimensionDic[subsetId];
                            subsetDef.Basic = "Sum " + dimension.Name + ";3";
                        }
                        else if (FilterPaths.ContainsKey(subsetId) && FilterPaths[subsetId].Count == 1)
                        {
                            subsetDef.Basic = FilterPaths[subsetId].First() + ";3";
                        }
                        else
                        {
                            subsetDef.Basic = null;
                            if (!subsetDef.HasDefaultStructural())
                            {
                                subsetDef.AddStructural(";0;False;;;;;;;True");
                            }
                        }
                        break;
                    }
                case AxisType.Column:
                    {
                        subsetDef.Sorting = ViewCommon.SortingFilter(2, SortingFilterType.SortConsolidationOrder);
                        // Structurals are read before basics are removed. When any exist they are
                        // kept as they are, so new filter paths only take effect after
                        // FilterPathsChanged has cleared them.
                        List<string> allStructurals = subsetDef.GetAllStructurals();
                        subsetDef.RemoveBasics();
                        if (allStructurals != null && allStructurals.Count >= 1)
                        {
                            this.Log().Info("/// Keeping the old structurals for column");
                        }
                        else
                        {
                            // Otherwise one structural filter is added per selected path, so three
                            // paths give three entries; with no entry or an empty set, the default
                            // structural is added instead.
                            if (this.FilterPaths.ContainsKey(subsetDef.Id) && this.FilterPaths[subsetDef.Id].Count > 0)
                            {
                                foreach (string current in this.FilterPaths[subsetDef.Id])
                                {
                                    string item = ViewCommon.CreateStructuralFilter(current, 0, false, null, string.Empty, null, null, 0, 0, true);
                                    subsetDef.AddStructural(item);
                                }
                            }
                            else
                            {
                                subsetDef.AddStructural(";0;False;;;;;;;True");
                            }
                        }
                        break;
                    }
                case AxisType.Row:
                    {
                        subsetDef.Sorting = ViewCommon.SortingFilter(2, SortingFilterType.SortConsolidationOrder);
                        // Same steps as the column case: existing structurals survive; otherwise
                        // they are built from the filter paths, or the default is used.
                        List<string> allStructurals = subsetDef.GetAllStructurals();
                        subsetDef.RemoveBasics();
                        if (allStructurals != null && allStructurals.Count >= 1)
                        {
                            this.Log().Info("/// Keeping the old structurals for row");
                        }
                        else
                        {
                            if (this.FilterPaths.ContainsKey(subsetDef.Id) && this.FilterPaths[subsetDef.Id].Count > 0)
                            {
                                foreach (string current in this.FilterPaths[subsetDef.Id])
                                {
                                    string item = ViewCommon.CreateStructuralFilter(current, 0, false, null, string.Empty, null, null, 0, 0, true);
                                    subsetDef.AddStructural(item);
                                }
                            }
                            else
                            {
                                subsetDef.AddStructural(";0;False;;;;;;;True");
                            }
                        }
                        break;
                    }
            }
            SubsetDefs[subsetId] = subsetDef;
            return subsetDef;
        }
    }
}
