/*
 * Shared vocabulary for the view XML and for the semicolon-separated filter strings used with it.
 * Constants and XName keys give the schema version, the namespace, and element and attribute
 * names, some in no namespace and the rest in Xmlns. The Create helpers assemble filter strings
 * field by field with ParametersSeparator, writing null nullables as empty fields and bools as
 * True or False, and the Parse helpers split them back. Sorting filters end in a path-mode field:
 * SortingFilter appends it, ConvertSortingFilter replaces a trailing True with it, and
 * GetSortingType ignores it. Basic filters quote multi-segment paths in path mode 2 and store a
 * type after the separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using VelreBex.Data;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace VelreBex.UnifiedView
{
    public  static class ViewCommon
    {
        //Schema Version
      public const decimal SchemaVersion = 1.7m;
       //XML Namespace
       public static readonly XNamespace Xmlns = "http://www.zalvonix.com/palo/ViewXML";
      //constants
     public const string StoredIdPrefix = "ST";
        public const string LocalExpandPrefix = "LE";
    /// <summary>
    /// Equals what CreateStructuralFilter returns for an empty element with relativeLevels true and
    /// every other argument at its default. That is ten fields, six of them empty between False and
    /// True.
    /// </summary>
    public const string DefaultStructural = ";0;False;;;;;;;True";

        /// <summary>
        /// These keys carry no namespace, unlike the Xmlns-prefixed keys from SubsetKey onward.
        /// TypeKey and ViewTypeKey share the local name "type" but are distinct XNames.
        /// </summary>
        public static XName GuidKey { get; } = "guid";
        public static XName SchemaVersionKey { get; } = "schemaVersion";
        public static XName CellRefKey { get; } = "cellRef";
        public static XName IdKey { get; } = "id";
        public static XName ZeroSuppressionKey { get; } = "zeroSuppression";
        public static XName ParentKey { get; } = "parent";
        public static XName SkipKey { get; } = "skip";
        public static XName TypeKey { get; } = "type";
        public static XName ReverseOrderKey { get; } = "reverseOrder";
        public static XName HiddenKey { get; } = "hidden";
        public static XName DefaultDimensionKey { get; } = "default";

        public static XName SubsetKey { get; } = Xmlns + "subset";
        public static XName ExceptKey { get; } = Xmlns + "except";
        public static XName PositionKey { get; } = Xmlns + "position";
        public static XName RulesKey { get; } = Xmlns + "rules";
        public static XName RuleKey { get; } = Xmlns + "rule";
        public static XName NameKey { get; } = Xmlns + "name";
        public static XName UserFunctionKey { get; } = Xmlns + "function";
        public static XName ElementKey { get; } = Xmlns + "element";
        public static XName DimensionKey { get; } = Xmlns + "dimension";
        public static XName IndentKey { get; } = Xmlns + "indent";
        public static XName Alias1Key { get; } = Xmlns + "alias1";
        public static XName Alias2Key { get; } = Xmlns + "alias2";
        public static XName PropertyNamesKey { get; } = Xmlns + "propertynames";
        public static XName PropertiesKey { get; } = Xmlns + "properties";
        public static XName AliasFormatKey { get; } = Xmlns + "aliasFormat";
        public static XName BasicKey { get; } = Xmlns + "basic";
        public static XName TextKey { get; } = Xmlns + "text";
        public static XName FieldKey { get; } = Xmlns + "field";
        public static XName SortingKey { get; } = Xmlns + "sorting";
        public static XName StructuralKey { get; } = Xmlns + "structural";
        public static XName DataKey { get; } = Xmlns + "data";
        public static XName StoredKey { get; } = Xmlns + "stored";
        public static XName ViewKey { get; } = Xmlns + "view";
        public static XName ViewTypeKey { get; } = Xmlns + "type";
        public static XName ConnectionKey { get; } = Xmlns + "connection";
        public static XName CubeKey { get; } = Xmlns + "cube";
        public static XName SubsetDefKey { get; } = Xmlns + "subsetDef";
        public static XName DataFunctionKey { get; } = Xmlns + "dataFunction";
        public static XName StyleKey { get; } = Xmlns + "style";
        public static XName ColumnWidthKey { get; } = Xmlns + "columnWidth";
        public static XName IndentFactorKey { get; } = Xmlns + "indentFactor";
        /// <summary>
        /// Same local name as ZeroSuppressionKey above, but in the Xmlns namespace, so the two do
        /// not match each other.
        /// </summary>
        public static XName ZeroSuppressioKey { get; } = Xmlns + "zeroSuppression";
        public static XName DisplayGridlinesKey { get; } = Xmlns + "displayGridlines";
        public static XName WrapLabelsKey { get; } = Xmlns + "wrapLabels";
        public static XName MarkConsolidationsKey { get; } = Xmlns + "markConsolidations";
        public static XName ExpandModeKey { get; } = Xmlns + "expandMode";
        public static XName PathModeKey { get; } = Xmlns + "pathMode";
        public static XName HeadersKey { get; } = Xmlns + "headers";
        public static XName RowsKey { get; } = Xmlns + "rows";
        public static XName ColumnsKey { get; } = Xmlns + "columns";
        public static XName AreaKey { get; } = Xmlns + "area";
        public static XName CellPropertiesKey { get; } = Xmlns + "cellProperties";
        public static XName CustomDataKey { get; } = Xmlns + "customData";
        public static XName EntryKey { get; } = Xmlns + "entry";
        public static XName KeyKey { get; } = Xmlns + "key";
        public static XName ValueDataKey { get; } = Xmlns + "value";

        /// <summary>
        /// Looked up with the default case-sensitive comparer, so only the upper-case names listed
        /// here resolve; "sum" would not.
        /// </summary>
        public static Dictionary<string, CalMemberFunctionTypes> CalMemberFunctionTypesMap { get; } =
            new Dictionary<string, CalMemberFunctionTypes>()
            {
                {"SUM", CalMemberFunctionTypes.Sum},
                {"MIN", CalMemberFunctionTypes.Min},
                {"MAX", CalMemberFunctionTypes.Max},
                {"AVG", CalMemberFunctionTypes.Average}             
            };
        //Pick list constants
     public const char ParametersSeparator = ';';
        /// <summary>
        /// Has the same shape as CreateBasicFilter with a blank definition and type 3, which yields
        /// exactly ";3".
        /// </summary>
        public const string PickListEmpty = ";3";

        //helper functions
        public static string SortingFilter(int pathMode, SortingFilterType filterType)
        {
            // Any pathMode other than 1 or 2 falls back to "2". Example: SortAscending with
            // pathMode 1 gives "1;2;;0;;0;1;;;1".
            var path = 2.ToString(CultureInfo.InvariantCulture);
            //or sorting will be performed by element index
            if (pathMode == 1 || pathMode == 2)
            {
                path = pathMode.ToString(CultureInfo.InvariantCulture);
            }
            // Fields line up with CreateSortingFilter's parameters. For example, SortDescending is
            // whole 1, criteria 2, reverse 2, showDuplicates 1. Types without a case, such as
            // NoFilter, get the criteria 0 string, which GetSortingType reads back as
            // HeaderSortingFilter.
            switch (filterType)
            {
                case SortingFilterType.HeaderSortingFilter:
                    return "1;4;;0;;0;1;1;;" + path;
                case SortingFilterType.SortConsolidationOrder:
                    return "1;4;;0;;0;1;;;" + path;
                case SortingFilterType.SortAscending:
                    return "1;2;;0;;0;1;;;" + path;
                case SortingFilterType.SortDescending:
                    return "1;2;;0;;2;1;;;" + path;
                case SortingFilterType.ReverseSortConsolidationOrder:
                    return "1;4;;0;;1;1;;;" + path;
                case SortingFilterType.ReverseSortAscending:
                    return "1;2;;0;;1;1;;;" + path;
                case SortingFilterType.ReverseSortDescending:
                    return "1;2;;0;;3;1;;;" + path;
                case SortingFilterType.PickListDefinitionOrder:
                    // The pick-list variants write whole 0 and showDuplicates 0. The ascending and
                    // descending ones use criteria 2, like the normal sorts.
                    return "0;0;;0;;0;0;;;" + path;
                case SortingFilterType.PickListAscending:
                    return "0;2;;0;;0;0;;;" + path;
                case SortingFilterType.PickListDescending:
                    return "0;2;;0;;2;0;;;" + path;
                case SortingFilterType.StoredSubsetAsis:
                    // Every field except criteria 5 and the path is left empty.
                    return ";5;;;;;;;;" + path;
                default:
                    return "1;0;;0;;0;1;1;;" + path;
            }
        }

        /// <summary>
        /// Maps a sorting filter string back to its type, ignoring the final path-mode character.
        /// Example: "1;2;;0;;2;1;;;1" gives SortDescending. A missing or empty filter gives NoFilter.
        /// </summary>
        public static SortingFilterType GetSortingType(string sortingFilter)
        {
            if (string.IsNullOrEmpty(sortingFilter))
            {
                return SortingFilterType.NoFilter;
            }
            // A trailing True is first turned into path mode 2, so both forms reduce to the same
            // prefix. Remove then drops one character, which is the whole path field only while
            // that field is a single digit. Example: "1;2;;0;;0;1;;;True" becomes
            // "1;2;;0;;0;1;;;2" and then "1;2;;0;;0;1;;;", giving SortAscending. Any unmatched
            // non-empty string falls to HeaderSortingFilter rather than NoFilter.
            sortingFilter = ConvertSortingFilter(sortingFilter, 2);
            var shortSortingFilter = sortingFilter.Remove(sortingFilter.Length - 1);
            switch (shortSortingFilter)
            {
                // This table does not mirror SortingFilter exactly. HeaderSortingFilter here has
                // criteria 0, not 4. Pick-list strings are accepted with showDuplicates 1 or with
                // the 0 that SortingFilter writes.
                case "1;0;;0;;0;1;1;;":
                    return SortingFilterType.HeaderSortingFilter;
                case "1;4;;0;;0;1;;;":
                    return SortingFilterType.SortConsolidationOrder;
                case "1;2;;0;;0;1;;;":
                    return SortingFilterType.SortAscending;
                case "1;2;;0;;2;1;;;":
                    return SortingFilterType.SortDescending;
                case "1;4;;0;;1;1;;;":
                    return SortingFilterType.ReverseSortConsolidationOrder;
                case "1;2;;0;;1;1;;;":
                    return SortingFilterType.ReverseSortAscending;
                case "1;2;;0;;3;1;;;":
                    return SortingFilterType.ReverseSortDescending;
                case "0;0;;0;;0;1;;;":
                case "0;0;;0;;0;0;;;":
                    return SortingFilterType.PickListDefinitionOrder;
                case "0;2;;0;;0;1;;;":
                case "0;2;;0;;0;0;;;":
                    return SortingFilterType.PickListAscending;
                case "0;2;;0;;2;1;;;":
                case "0;2;;0;;2;0;;;":
                    return SortingFilterType.PickListDescending;
                case ";5;;;;;;;;":
                    return SortingFilterType.StoredSubsetAsis;
                default:
                    return SortingFilterType.HeaderSortingFilter;
            }
        }


        /// <summary>
        /// A null argument leaves its field empty, because the boxed null is appended as nothing.
        /// With every default the result is "1;0;;0;;0;1;;;2", ten fields and nine separators.
        /// </summary>
        public static string CreateSortingFilter(int? whole = 1, int? criteria = 0, int? attribute = null, int? typeLimitation = 0, int? level = null, int? reverse = 0, int? showDuplicates = 1, int? limitCount = null, int? limitStart = null, int? path = 2)
        {                  
            var sb = new StringBuilder();
            sb.Append(whole);
            sb.Append(ParametersSeparator);
            sb.Append(criteria);
            sb.Append(ParametersSeparator);
            sb.Append(attribute);
            sb.Append(ParametersSeparator);
            sb.Append(typeLimitation);
            sb.Append(ParametersSeparator);
            sb.Append(level);
            sb.Append(ParametersSeparator);
            sb.Append(reverse);
            sb.Append(ParametersSeparator);
            sb.Append(showDuplicates);
            sb.Append(ParametersSeparator);
            sb.Append(limitCount);
            sb.Append(ParametersSeparator);
            sb.Append(limitStart);
            sb.Append(ParametersSeparator);
            sb.Append(path);
            return sb.ToString();
        }

        /// <summary>
        /// Joins the given fields with ParametersSeparator, the inverse of ParseSortingFilter.
        /// </summary>
        public static string CreateSortingFilter(string[] filterParams)
        {
            var sb = new StringBuilder();
            foreach (var filterParam in filterParams)
            {
                sb.Append(filterParam);
                sb.Append(ParametersSeparator);
            }
            // Drops the separator added after the last field, which assumes filterParams has at
            // least one entry.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        public static string[] ParseSortingFilter(string sortingFilter)
        {
            // A plain Split keeps empty entries, so a ten-field filter always gives ten strings,
            // some of them empty.
            var parameters = sortingFilter.Split(ParametersSeparator);
            return parameters;
        }
        public static string ConvertSortingFilter(string sortingFilter, int pathMode = 2)
        {
            // Only a filter ending in ";True" is changed, but Replace then rewrites every ";True"
            // in it. Example: "1;2;;0;;0;1;;;True" with pathMode 1 becomes "1;2;;0;;0;1;;;1".
            if (sortingFilter.EndsWith(";True", StringComparison.Ordinal) ) {
                var path = ";" + pathMode.ToString(CultureInfo.InvariantCulture);
               return sortingFilter.Replace(";True", path);
            }
             return sortingFilter;
        }

        public static string CreateTextFilter(string stext = "", int? indent = 0)
        {
            var sb = new StringBuilder();
            // The text is wrapped in double quotes exactly as given, then ParametersSeparator and
            // the indent. Example: ("abc", 0) gives "\"abc\";0", and a null indent leaves the last
            // field empty.
            sb.Append('"');
            sb.Append(stext);
            sb.Append('"');
            sb.Append(ParametersSeparator);
            sb.Append(indent);
            return sb.ToString();
        }
        public static string CreateStoredFilter(string storedFilter = "", bool isGlobal = false)
        {
            var sb = new StringBuilder();
            sb.Append('"');
            // A null or whitespace name gives an empty quoted pair, and isGlobal is written as
            // True or False, so ("", false) gives "\"\";False".
            if (!string.IsNullOrWhiteSpace(storedFilter))
            {
                sb.Append(StringUtils.EscapeDoubleQuote(storedFilter));
            }
            sb.Append('"');
            sb.Append(ParametersSeparator);
            sb.Append(isGlobal);
            return sb.ToString();
        }
        public static string[] ParseStoredFilter(string storedFilter)
        {      
            var parameters = StringUtils.Split(storedFilter, ParametersSeparator, false);
            // Quotes are stripped from the name only when the split yields the two fields
            // CreateStoredFilter writes. Any other count is returned as split.
            if (parameters.Length == 2)
            {
                parameters[0] = StringUtils.RemoveQuoteAtBeginAndEnd(parameters[0]);
            }
            return parameters;
        }
        public static string CreateStructuralFilter(string element, int? above = 0, bool? exclusive = false, int? hide = null, string revolveElem = "", int? revolveCount = null, int? revolveAdd = null, int? levelStart = null, int? levelEnd = null, bool? relativeLevels = false)
        {
            var sb = new StringBuilder();
            // A blank element leaves the first field empty. The remaining nine fields follow the
            // parameter order, with null nullables empty and bools as True or False.
            if (!string.IsNullOrWhiteSpace(element))
            {
                sb.Append(element);
            }
            sb.Append(ParametersSeparator);
            sb.Append(above);
            sb.Append(ParametersSeparator);
            sb.Append(exclusive);
            sb.Append(ParametersSeparator);
            sb.Append(hide);
            sb.Append(ParametersSeparator);
            sb.Append(revolveElem);
            sb.Append(ParametersSeparator);
            sb.Append(revolveCount);
            sb.Append(ParametersSeparator);
            sb.Append(revolveAdd);
            sb.Append(ParametersSeparator);
            sb.Append(levelStart);
            sb.Append(ParametersSeparator);
            sb.Append(levelEnd);
            sb.Append(ParametersSeparator);
            sb.Append(relativeLevels);
            return sb.ToString();
        }

        /// <summary>
        /// Structural filter showing the element with its descendents down to the given number of
        /// relative levels (levelStart 0, levelEnd descendents); without children levelEnd is 0, the
        /// collapsed form.
        /// </summary>
        public static string CreateStructuralFilter(string element, bool withChildren, int descendents)
        {
            // Example: ("X", true, 2) gives "X;0;False;;;;;0;2;True", and with withChildren false
            // the levelEnd field becomes 0.
            return CreateStructuralFilter(element, 0, false, null, "", null, null, 0, withChildren ? descendents : 0, true);
        }

        public static string[] ParseStructuralFilter(string structuralFilter)
        {
            var parameters = StringUtils.SplitStructuralFilter(structuralFilter);
            return parameters;
        }

        public static string CreateBasicFilter(string definition, int pathMode, int? type)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(definition))
            {
                // Only in pathMode 2 is a definition with more than one backslash-separated
                // segment escaped and passed to AddDoubleQuotesAndAppend. Single-segment paths and
                // other modes are written as given.
                if (pathMode == 2)
                {
                    var paths = StringUtils.Split(definition, '\\', false);
                    if (paths.Length > 1)
                        StringUtils.AddDoubleQuotesAndAppend(sb, StringUtils.EscapeDoubleQuote(definition));
                    else
                        sb.Append(definition);
                }
                else
                    sb.Append(definition);
            }

            // The type follows the separator and is empty when null, so a blank definition gives
            // just ";" plus the type.
            sb.Append(ParametersSeparator);
            sb.Append(type);
            return sb.ToString();
        }
        public static string CreateBasicFilter(HashSet<string> definition, int pathMode, int? type)
        {
            var sb = new StringBuilder();
            // Each non-blank entry is written as in the single-string overload and followed by a
            // comma. Blank entries are skipped, and order follows the set's enumeration.
            foreach (var def in definition)
            {
                if (!string.IsNullOrWhiteSpace(def))
                {
                    if (pathMode == 2)
                    {
                        var paths = StringUtils.Split(def, '\\', false);
                        if (paths.Length > 1)
                            StringUtils.AddDoubleQuotesAndAppend(sb, StringUtils.EscapeDoubleQuote(def));
                        else
                            sb.Append(def);
                    }
                    else
                        sb.Append(def);
                    sb.Append(',');
                }
            }
            // Any written entry leaves at least two characters, so this removes exactly the
            // trailing comma. An empty or all-blank set leaves nothing to remove.
            if (sb.Length > 1)
                sb.Remove(sb.Length - 1, 1);            
            sb.Append(ParametersSeparator);
            sb.Append(type);
            return sb.ToString();
        }

        public static string CreateBasicFilter(Dictionary<string, HashSet<string>> definition, int pathMode, bool flat, int? type)
        {
            var sb = new StringBuilder();
            // Dictionary keys are ignored; only the value sets are written, and empty sets are
            // skipped. Unlike the HashSet overload, blank items are not filtered out here.
            foreach (var pathSet in definition.Values)
            {
                if (pathSet.Count > 0)
                {
                    // In flat mode only the first item each set enumerates is written; otherwise
                    // every item is.
                    if (flat)
                    {
                        if (pathMode == 2)
                        {
                            var paths = StringUtils.Split(pathSet.First(), '\\', false);
                            if (paths.Length > 1)
                                StringUtils.AddDoubleQuotesAndAppend(sb, StringUtils.EscapeDoubleQuote(pathSet.First()));
                            else
                                sb.Append(pathSet.First());
                        }
                        else
                            sb.Append(pathSet.First());
                       
                        sb.Append(',');
                    }
                    else
                    {
                        foreach (string item in pathSet)
                        {
                            if (pathMode == 2)
                            {
                                var paths = StringUtils.Split(item, '\\', false);
                                if (paths.Length > 1)
                                    StringUtils.AddDoubleQuotesAndAppend(sb, StringUtils.EscapeDoubleQuote(item));
                                else
                                    sb.Append(item);
                            }
                            else
                                sb.Append(item);
                            
                            sb.Append(',');
                        }
                    }
                }
            }
            if (sb.Length > 1)
                sb.Remove(sb.Length - 1, 1);
            sb.Append(ParametersSeparator);
            sb.Append(type);
            return sb.ToString();
        }

        public static HashSet<string> ParseBasicFilter(string basicFilter, int pathMode, out int type)
        {
            var parameters = StringUtils.Split(basicFilter, ParametersSeparator, false);
            // The filter must contain the separator, because parameters[1] is read without a
            // length check. A non-numeric type becomes 0.
            if (!int.TryParse(parameters[1], out type))
                type = 0;

            // The definition part is split on commas. In pathMode 2 each entry then loses its
            // surrounding quotes and escaped double quotes, undoing what CreateBasicFilter added.
            parameters = StringUtils.Split(parameters[0], ',', false);
            if (pathMode == 2)
            {
                for (var i = 0; i < parameters.Length; i++)
                {
                            parameters[i] = StringUtils.RemoveQuoteAtBeginAndEnd(parameters[i]);
                            parameters[i] = StringUtils.RemoveEscapeDoubleQuote(parameters[i]);
                }
            }

            // The set collapses duplicate paths, so "a,a;1" gives one entry.
            return new HashSet<string>(parameters);
        }

        public static string FirstBasicPath(string filter, int pathMode)
        {
            // The type is discarded, and the first path is whichever the resulting set enumerates
            // first.
            return ParseBasicFilter(filter, pathMode, out _).FirstOrDefault();
        }
        public static string GenerateGuid()
        {
            // The "N" format gives 32 hex digits with no hyphens or braces.
            return Guid.NewGuid().ToString("N");
        }
        public static string ConvertBasicPathToStructural(string path, int pathMode)
        {
            // Applies the same unquoting and unescaping as ParseBasicFilter does for each entry,
            // but to a single path. Other path modes return the path unchanged.
            if (pathMode == 2)
            {
                var structure = StringUtils.RemoveQuoteAtBeginAndEnd(path);
                structure = StringUtils.RemoveEscapeDoubleQuote(structure);
                return structure;
            }

            return path;
        }
        public static XDocument ValidatViewXml(string viewXml, System.Xml.Schema.ValidationEventHandler valhandler)
        {
                // The view XML is passed through Utf16ToUtf8 before being checked against
                // GeneralConst.ViewScheme under the Xmlns namespace. Validation events go to
                // valhandler.
                return StringUtils.ValidateXml(Xmlns.ToString(), StringUtils.Utf16ToUtf8(viewXml), GeneralConst.ViewScheme, valhandler);
        }
    }
}
