/*
 * JSON tree node holding an id and child nodes, which SortedDictionary keeps in ascending key
 * order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProMISe.Entities
{
    public class Child
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "children")]
        public SortedDictionary<int, Child> Children { get; set; }
    }
}
