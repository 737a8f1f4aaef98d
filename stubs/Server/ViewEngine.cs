// Replacement of the remote reporting/OLAP server: executes a view XML against a cube. Rows, columns
// and headers come from the view's subsets and their definitions (stored filters, basic selections,
// rules, structural expansions, sorting by name); values come from the cube's cells, where a
// consolidated element sums the base elements below it and a rule aggregates its listed elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Stubs.Server
{
    /// <summary>
    /// A view the server cannot execute; the message becomes the HTTP reason phrase.
    /// </summary>
    public sealed class ViewException : Exception
    {
        public ViewException(string message) : base(message)
        {
        }
    }

    public sealed class ViewEngine
    {
        /// <summary>
        /// One axis position of a subset: a dimension element, or a rule over several elements.
        /// </summary>
        private sealed class Entry
        {
            public Element Element { get; set; }
            public string RuleName { get; set; }
            public string Function { get; set; }
            public List<Element> RuleElements { get; set; }
        }

        private sealed class AxisSubset
        {
            public bool Hidden { get; set; }
            public bool ZeroSuppression { get; set; }
            public int DimensionIndex { get; set; }
            public List<Entry> Entries { get; set; }
        }

        private readonly Cube cube;
        private readonly XDocument document;
        private readonly List<XElement> subsetDefs;
        private readonly int pathMode;
        private readonly string user;

        private ViewEngine(Cube cube, string xml, string user)
        {
            this.cube = cube;
            this.user = user;
            try
            {
                this.document = XDocument.Parse(xml);
            }
            catch (System.Xml.XmlException)
            {
                throw new ViewException("invalid view definition");
            }
            this.subsetDefs = this.Local(this.document.Root, "subsetDef").ToList();
            this.pathMode = int.TryParse(this.Local(this.document.Root, "pathMode").FirstOrDefault()?.Value, out var mode) ? mode : 2;
        }

        /// <summary>
        /// Executes the view and returns the grid as the client reads it: Rows, Columns and Headers
        /// as lists of levels of axis elements, Values as [row][column].
        /// </summary>
        public static JsonObject Execute(Cube cube, string xml, string user)
        {
            return new ViewEngine(cube, xml, user).Execute();
        }

        /// <summary>
        /// Checks that the XML is a view; returns its guid attribute.
        /// </summary>
        public static string ViewGuid(string xml)
        {
            try
            {
                var root = XDocument.Parse(xml).Root;
                return root.Name.LocalName == "view" ? (string)root.Attribute("guid") : null;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private JsonObject Execute()
        {
            var headers = this.ReadAxis("headers");
            var rows = this.ReadAxis("rows");
            var columns = this.ReadAxis("columns");

            // Every dimension starts on its first root element; hidden subsets and headers slice the
            // cube on their first entry.
            var slice = this.cube.Dimensions.Select(d => new Entry { Element = d.Roots.First() }).ToArray();
            foreach (var subset in headers.Concat(rows.Where(s => s.Hidden)).Concat(columns.Where(s => s.Hidden)))
            {
                if (subset.Entries.Count > 0)
                {
                    slice[subset.DimensionIndex] = subset.Entries[0];
                }
            }

            var viewZeroSuppression = this.Local(this.document.Root, "zeroSuppression").Any(e => e.Value == "1" || e.Value == "2" || e.Value.Equals("true", StringComparison.OrdinalIgnoreCase));
            var visibleRows = rows.Where(s => !s.Hidden).ToList();
            var visibleColumns = columns.Where(s => !s.Hidden).ToList();
            var rowPositions = Positions(visibleRows);
            var columnPositions = Positions(visibleColumns);

            var values = rowPositions.Select(row => columnPositions.Select(column =>
            {
                var coordinates = (Entry[])slice.Clone();
                Place(coordinates, visibleRows, row);
                Place(coordinates, visibleColumns, column);
                return this.Value(coordinates);
            }).ToList()).ToList();

            // Zero suppression drops the rows (columns) whose cells are all empty or zero.
            if (viewZeroSuppression || visibleRows.Any(s => s.ZeroSuppression))
            {
                var keep = Enumerable.Range(0, rowPositions.Count).Where(r => values[r].Any(v => v.HasValue && v.Value != 0)).ToList();
                rowPositions = keep.Select(r => rowPositions[r]).ToList();
                values = keep.Select(r => values[r]).ToList();
            }
            if (viewZeroSuppression || visibleColumns.Any(s => s.ZeroSuppression))
            {
                var keep = Enumerable.Range(0, columnPositions.Count).Where(c => values.Any(row => row[c].HasValue && row[c].Value != 0)).ToList();
                columnPositions = keep.Select(c => columnPositions[c]).ToList();
                values = values.Select(row => keep.Select(c => row[c]).ToList()).ToList();
            }

            var headerLevels = new JsonArray();
            foreach (var subset in headers.Where(s => !s.Hidden))
            {
                headerLevels.Add(new JsonArray(subset.Entries.Select(e => this.AxisElement(subset, e, false)).ToArray<JsonNode>()));
            }

            return new JsonObject
            {
                ["Rows"] = this.Levels(visibleRows, rowPositions),
                ["Columns"] = this.Levels(visibleColumns, columnPositions),
                ["Headers"] = headerLevels,
                ["Values"] = new JsonArray(values.Select(row => (JsonNode)new JsonArray(row.Select(v => v.HasValue ? JsonValue.Create(v.Value) : null).ToArray<JsonNode>())).ToArray())
            };
        }

        private static void Place(Entry[] coordinates, List<AxisSubset> subsets, List<Entry> position)
        {
            for (var i = 0; i < position.Count; i++)
            {
                coordinates[subsets[i].DimensionIndex] = position[i];
            }
        }

        /// <summary>
        /// All positions of an axis: the cartesian product of its subsets' entries, outer subset
        /// first. An axis without subsets has one empty position.
        /// </summary>
        private static List<List<Entry>> Positions(List<AxisSubset> subsets)
        {
            var positions = new List<List<Entry>> { new List<Entry>() };
            foreach (var subset in subsets)
            {
                positions = positions.SelectMany(p => subset.Entries.Select(e => p.Concat(new[] { e }).ToList())).ToList();
            }
            return positions;
        }

        /// <summary>
        /// One list per subset level, each as long as the axis; a label that repeats the one
        /// before it on all outer levels is marked sameasprev.
        /// </summary>
        private JsonArray Levels(List<AxisSubset> subsets, List<List<Entry>> positions)
        {
            var levels = new JsonArray();
            for (var level = 0; level < subsets.Count; level++)
            {
                var list = new JsonArray();
                for (var p = 0; p < positions.Count; p++)
                {
                    var same = p > 0 && positions[p].Take(level + 1).SequenceEqual(positions[p - 1].Take(level + 1));
                    list.Add(this.AxisElement(subsets[level], positions[p][level], same));
                }
                levels.Add(list);
            }
            return levels;
        }

        private JsonObject AxisElement(AxisSubset subset, Entry entry, bool sameAsPrevious)
        {
            if (entry.Element == null)
            {
                return new JsonObject
                {
                    ["Id"] = -1,
                    ["Name"] = entry.RuleName,
                    ["Alias"] = entry.RuleName,
                    ["Path"] = entry.RuleName,
                    ["Type"] = 3,
                    ["Indent"] = 0,
                    ["Level"] = 0,
                    ["sameasprev"] = sameAsPrevious
                };
            }

            var element = entry.Element;
            var ancestors = new List<string>();
            for (var e = element; e != null; e = e.Parent)
            {
                ancestors.Insert(0, e.Id.ToString(CultureInfo.InvariantCulture));
            }
            var json = new JsonObject
            {
                ["Id"] = element.Id,
                ["Name"] = element.Name,
                ["Alias"] = element.Name,
                ["Path"] = this.pathMode == 1 ? "[/" + string.Join("/", ancestors) + "]" : string.Join("\\", ancestors),
                ["Type"] = element.Children.Count > 0 ? 4 : 1,
                ["Indent"] = element.Depth + 1,
                ["Level"] = element.Level,
                ["sameasprev"] = sameAsPrevious
            };
            if (element.Location != null)
            {
                json["Location"] = new JsonObject { ["Latitude"] = element.Location[0], ["Longitude"] = element.Location[1] };
            }
            if (element.StyleFormat != null)
            {
                json["StyleFormat"] = element.StyleFormat.DeepClone();
            }
            return json;
        }

        /// <summary>
        /// The value of one cell. A rule coordinate aggregates the values of its elements; otherwise
        /// the value is the sum of the base cells below all coordinates, null when none exists.
        /// </summary>
        private double? Value(Entry[] coordinates)
        {
            var ruleIndex = Array.FindIndex(coordinates, c => c.Element == null);
            if (ruleIndex >= 0)
            {
                var rule = coordinates[ruleIndex];
                var parts = rule.RuleElements.Select(element =>
                {
                    var copy = (Entry[])coordinates.Clone();
                    copy[ruleIndex] = new Entry { Element = element };
                    return this.Value(copy);
                }).Where(v => v.HasValue).Select(v => v.Value).ToList();
                if (parts.Count == 0)
                {
                    return null;
                }
                var function = (rule.Function ?? string.Empty).ToUpperInvariant();
                return function.Contains("MIN") ? parts.Min() : function.Contains("MAX") ? parts.Max() : function.Contains("AVG") || function.Contains("AVERAGE") ? parts.Average() : parts.Sum();
            }

            var keys = new List<string> { null };
            foreach (var coordinate in coordinates)
            {
                var leaves = coordinate.Element.SelfAndDescendants().Where(e => e.Children.Count == 0).Select(e => e.Name).ToList();
                keys = keys.SelectMany(k => leaves.Select(l => k == null ? l : k + "|" + l)).ToList();
            }
            double? sum = null;
            foreach (var key in keys)
            {
                if (this.cube.Cells.TryGetValue(key, out var value))
                {
                    sum = (sum ?? 0) + value;
                }
            }
            return sum;
        }

        private List<AxisSubset> ReadAxis(string name)
        {
            var axis = this.Local(this.document.Root, name).FirstOrDefault();
            var subsets = new List<AxisSubset>();
            // A skipped axis is not computed, as while the filter of the other axis is edited.
            if (axis == null || IsTrue((string)axis.Attribute("skip")))
            {
                return subsets;
            }
            foreach (var subsetXml in axis.Elements().Where(e => e.Name.LocalName == "subset"))
            {
                var id = (string)subsetXml.Attribute("id");
                var definition = this.subsetDefs.FirstOrDefault(d => (string)d.Attribute("id") == id)
                    ?? throw new ViewException($"subset definition {id} missing");
                var stored = this.StoredDefinition(definition);
                var dimensionIndex = (int?)(stored ?? definition).Elements().FirstOrDefault(e => e.Name.LocalName == "dimension") ?? -1;
                if (dimensionIndex < 0 || dimensionIndex >= this.cube.Dimensions.Count)
                {
                    throw new ViewException($"dimension of subset {id} not found");
                }
                subsets.Add(new AxisSubset
                {
                    Hidden = IsTrue((string)subsetXml.Attribute("hidden")),
                    ZeroSuppression = IsTrue((string)subsetXml.Attribute("zeroSuppression")),
                    DimensionIndex = dimensionIndex,
                    Entries = this.Entries(definition, stored, subsetXml, this.cube.Dimensions[dimensionIndex])
                });
            }
            return subsets;
        }

        /// <summary>
        /// The stored subset definition a definition refers to through its subset child.
        /// </summary>
        private XElement StoredDefinition(XElement definition)
        {
            var reference = (string)definition.Elements().FirstOrDefault(e => e.Name.LocalName == "subset")?.Attribute("id");
            return reference == null ? null : this.subsetDefs.FirstOrDefault(d => (string)d.Attribute("id") == reference);
        }

        /// <summary>
        /// The entries of a subset: the stored filter's elements; else the basic selection (a rule
        /// name stands for the rule); else the rule; else the elements the structural filters show.
        /// No filter at all shows every element.
        /// </summary>
        private List<Entry> Entries(XElement definition, XElement stored, XElement subsetXml, Dimension dimension)
        {
            var ruleXml = subsetXml.Descendants().FirstOrDefault(e => e.Name.LocalName == "rule");
            Entry rule = null;
            if (ruleXml != null)
            {
                rule = new Entry
                {
                    RuleName = ruleXml.Descendants().FirstOrDefault(e => e.Name.LocalName == "name")?.Value ?? "Rule",
                    Function = ruleXml.Descendants().FirstOrDefault(e => e.Name.LocalName == "function")?.Value,
                    RuleElements = ruleXml.Descendants().Where(e => e.Name.LocalName == "element").Select(e => this.Resolve(dimension, e.Value)).ToList()
                };
            }

            var storedFilter = stored?.Elements().FirstOrDefault(e => e.Name.LocalName == "stored")?.Value;
            if (storedFilter != null)
            {
                var name = Unquote(SplitOutsideQuotes(storedFilter, ';')[0]);
                var filter = dimension.Filters.FirstOrDefault(f => f.Name == name && (f.Global || f.Owner == this.user))
                    ?? throw new ViewException($"filter {name} not found");
                return dimension.All.Where(e => filter.Elements.Contains(e.Name)).Select(e => new Entry { Element = e }).ToList();
            }

            var basics = definition.Elements().Where(e => e.Name.LocalName == "basic" && e.Value != ";3").Select(e => e.Value).ToList();
            if (basics.Count > 0)
            {
                var entries = new List<Entry>();
                foreach (var basic in basics)
                {
                    var selection = basic.Substring(0, Math.Max(0, basic.LastIndexOf(';')));
                    foreach (var path in SplitOutsideQuotes(selection, ',').Select(Unquote).Where(p => p.Length > 0))
                    {
                        entries.Add(rule != null && path == rule.RuleName ? rule : new Entry { Element = this.Resolve(dimension, path) });
                    }
                }
                return entries;
            }

            if (rule != null)
            {
                return new List<Entry> { rule };
            }

            var structurals = definition.Elements().Where(e => e.Name.LocalName == "structural").Select(e => e.Value).ToList();
            var sorted = Sorted(dimension, definition);
            if (structurals.Count == 0)
            {
                return sorted.Select(e => new Entry { Element = e }).ToList();
            }

            // The default structural (no element) shows the root elements; a structural with an
            // element shows its descendants from levelStart to levelEnd (0 is the element itself).
            var visible = new HashSet<Element>();
            foreach (var structural in structurals)
            {
                var fields = SplitOutsideQuotes(structural, ';');
                var path = Unquote(string.Join(";", fields.Take(Math.Max(1, fields.Count - 9))));
                if (path.Length == 0)
                {
                    visible.UnionWith(dimension.Roots);
                    continue;
                }
                var element = this.Resolve(dimension, path);
                var levelStart = fields.Count >= 10 && int.TryParse(fields[fields.Count - 3], out var start) ? start : 0;
                var levelEnd = fields.Count >= 10 && int.TryParse(fields[fields.Count - 2], out var end) ? end : int.MaxValue;
                visible.UnionWith(element.SelfAndDescendants().Where(e => e.Depth - element.Depth >= levelStart && e.Depth - element.Depth <= levelEnd));
            }
            return sorted.Where(visible.Contains).Select(e => new Entry { Element = e }).ToList();
        }

        /// <summary>
        /// The dimension's elements in the order of the definition's sorting: sorted by name
        /// (criterion 2; reverse 2 or 3 descending) below each parent, else in the dimension's order.
        /// </summary>
        private static List<Element> Sorted(Dimension dimension, XElement definition)
        {
            var fields = ((string)definition.Elements().FirstOrDefault(e => e.Name.LocalName == "sorting") ?? string.Empty).Split(';');
            if (fields.Length < 6 || fields[1] != "2")
            {
                return dimension.All;
            }
            var descending = fields[5] == "2" || fields[5] == "3";
            IEnumerable<Element> Walk(IEnumerable<Element> level) => (descending ? level.OrderByDescending(e => e.Name, StringComparer.OrdinalIgnoreCase) : level.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase))
                .SelectMany(e => new[] { e }.Concat(Walk(e.Children)));
            return Walk(dimension.Roots).ToList();
        }

        /// <summary>
        /// Finds the element a path ends in: "a\b\c" (path mode 2) or "[/a/b/c]" (path mode 1), each
        /// part an element id or name.
        /// </summary>
        private Element Resolve(Dimension dimension, string path)
        {
            var parts = path.StartsWith("[", StringComparison.Ordinal)
                ? path.Trim('[', ']').Split('/', StringSplitOptions.RemoveEmptyEntries).ToList()
                : SplitOutsideQuotes(path, '\\').Select(Unquote).ToList();
            return dimension.Find(parts.LastOrDefault() ?? string.Empty)
                ?? throw new ViewException($"element {path} not found in {dimension.Name}");
        }

        private IEnumerable<XElement> Local(XElement root, string name)
        {
            return root.DescendantsAndSelf().Where(e => e.Name.LocalName == name);
        }

        private static bool IsTrue(string value)
        {
            return value != null && (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        private static List<string> SplitOutsideQuotes(string value, char separator)
        {
            var parts = new List<string>();
            var quoted = false;
            var start = 0;
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (value[i] == separator && !quoted)
                {
                    parts.Add(value.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(value.Substring(start));
            return parts;
        }

        private static string Unquote(string value)
        {
            value = value.Trim();
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
            }
            return value;
        }
    }
}
