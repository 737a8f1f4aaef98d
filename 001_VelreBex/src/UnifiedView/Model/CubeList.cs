/*
 * Response holding a database's cubes; StoredTimestamp is left out of JSON.
 */
using Equ;
using VelreBex.Request;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelreBex.UnifiedView.Model
{
    public class CubeList : MemberwiseEquatable<CubeList>, IResponse
    {
        public IList<Cube> Cubes { get; set; }

        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; }
    }
}
