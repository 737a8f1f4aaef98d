/*
 * Response holding a cube's dimensions, which DatabaseServer searches by name; StoredTimestamp is
 * not serialized.
 */
using Equ;
using VelreBex.Request;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelreBex.UnifiedView.Model
{
    public class DimensionList : IResponse
    {
        public IList<Dimension> Dimensions { get; set; }

        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; }
    }
}
