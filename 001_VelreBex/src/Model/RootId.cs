/*
 * JSON shape locating a root by group, hierarchy and node; deserialization fails if any of them,
 * or a component's id or name, is absent.
 */
using System;
using Newtonsoft.Json;

namespace VelreBex.Model
{
    public class RootId
    {
        [JsonProperty(Required = Required.Always)]
        public Component Group { get; private set; }

        [JsonProperty(Required = Required.Always)]
        public Component Hierarchy { get; private set; }

        [JsonProperty(Required = Required.Always)]
        public String Node { get; private set; }

        /// <summary>
        /// Id-and-name pair shared by group and hierarchy; as a struct it is copied by value.
        /// </summary>
        public struct Component
        {
            [JsonProperty(Required = Required.Always)]
            public String Id { get; private set; }

            [JsonProperty(Required = Required.Always)]
            public String Name { get; private set; }
        }
    }
}
