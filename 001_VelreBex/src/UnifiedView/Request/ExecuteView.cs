/*
 * Builds the executeView call for one unified view and, once the server answers, fills in the
 * layout fields of every returned axis element. The request serializes the view's database, cube
 * and XML definition, while the view object itself stays out of the JSON. ProcessResponse walks
 * rows, columns and headers level by level. It gives each element its axis, index and subset id, a
 * comma-joined position built from the level before, and a drill state read from the view's subset
 * definitions. The cache key ties a cached result to the view's Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Equ;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.UnifiedView.Model;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Request
{
    public class ExecuteView : MemberwiseEquatable<ExecuteView>, IApiRequest<ViewData>, ICacheRequest<ViewData>
    {
        /// <summary>
        /// Example: a view whose Guid is g gives "executeView-g". UnifiedView must be set before
        /// this key is read.
        /// </summary>
        [MemberwiseEqualityIgnore]
        [JsonIgnore]
        public string CacheKey => Method + "-" + UnifiedView.Guid;
        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public string ResourceKey => CacheKey;

        /// <summary>
        /// Left out of the JSON, but it has no MemberwiseEqualityIgnore, so it still takes part in
        /// equality. Every derived property below reads it.
        /// </summary>
        [JsonIgnore]
        public IUnifiedView UnifiedView { get; set; }

        public string Database => UnifiedView.Database;

        public string Cube => UnifiedView.Cube;
        /// <summary>
        /// Sent as Base64 of the UTF-8 view XML, unformatted.
        /// </summary>
        public string ViewDefinition
        {
            get
            {
                // Rebuilt on each read, so the sent definition reflects the view as it is when the
                // request is serialized.
                var viewXml = UnifiedView.ToXml(false);
                byte[] bytes = Encoding.UTF8.GetBytes(viewXml);
                return Convert.ToBase64String(bytes);
            }
        }

        public Task ProcessResponse(ViewData response, IServer server)
        {
            var axisData = new Dictionary<AxisType, IList<IList<AxisElement>>>()
            {
                { AxisType.Row, response.Rows },
                { AxisType.Column, response.Columns },
                { AxisType.Header, response.Headers }
            };
            foreach (var axis in axisData)
            {
                // Levels are visited in ascending order, so level r-1 already has its Position
                // when level r copies from it.
                for (int r = 0; r < axis.Value.Count; r++)
                {
                    var list = axis.Value[r];
                    // For r = 0, ElementAtOrDefault(-1) yields null, so the first level gets no
                    // Position from here.
                    var posList = axis.Value.ElementAtOrDefault(r - 1);

                    // One subset definition per level of the axis. Its id is stamped on each
                    // element, and its description supplies the Except clauses used in the drill
                    // check.
                    var subsetDef = UnifiedView.SubsetDefForAxisPosition(axis.Key, r);
                    var subsetDesc = UnifiedView.SubsetForId(subsetDef.Id);

                    for (int l = 0; l < list.Count; l++)
                    {
                        var element = list[l];
                        // Header levels list each header's own elements, so the level before
                        // may be shorter; an element past its end has no parent position.
                        var pos = posList?.ElementAtOrDefault(l);
                        element.Axis = axis.Key;
                        element.Index = (uint)l;
                        element.SubsetId = subsetDef.Id;
                        // Example: a level 0 element with Path "A" and no Position gives its level
                        // 1 counterpart the Position "A". If that element's Path is "B", the level
                        // 2 element gets "A,B".
                        if (pos != null)
                        {
                            if (string.IsNullOrEmpty(pos.Position))
                            {
                                element.Position = pos.Path;
                            }
                            else
                            {
                                element.Position = pos.Position + "," + pos.Path;
                            }
                        }
                       
                        if (element.Type == AxisElementType.Consolidated)
                        {
                            if (element.Indent > 0)
                            { 
                                //not exactly right, element could come from a different source than at the header
                                //then we need the subset def of where it comes from (Except clause)
                                var ssDef = subsetDef;
                                // An Except matching the element's Position redirects the
                                // expansion lookup to the subset definition it names.
                                var except = subsetDesc.GetExcept(element.Position);
                                if (except != null)
                                {
                                    ssDef = UnifiedView.SubsetDefForId(except.SubsetId);
                                }

                                // A null definition leaves pathExpanded null, which matches
                                // neither Expanded nor Partial and so ends in Collapsed.
                                var pathExpanded = ssDef?.IsPathExpanded(element.Path, UnifiedView.PathMode);
                                if (pathExpanded == ExpandState.Expanded || pathExpanded == ExpandState.Partial)
                                {
                                    //parent node is expended
                                    element.DrillState = AxisDrillState.Expaned;
                                }
                                else
                                {
                                    element.DrillState = AxisDrillState.Collapsed;
                                }
                            }
                            else
                            {
                                //consolidation member on big plus
                                element.DrillState = AxisDrillState.None;
                            }
                        }
                        else
                        {
                            element.DrillState = AxisDrillState.None;
                        }
                    }
                }
            }
          // All the work above is synchronous, so an already completed task is returned.
          return Task.CompletedTask;
        }

        /// <summary>
        /// Fixed name, also the first part of CacheKey. It is excluded from equality because it
        /// never varies.
        /// </summary>
        [MemberwiseEqualityIgnore]
        public string Method { get; } = "executeView";

        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public ViewData EmptyResponseFallback { get; } = null;
    }
}
