/*
 * Holds one node read from JSON, with an id, an active flag and separate nlText, enText and deText
 * strings.
 */
using Newtonsoft.Json;

namespace ProMISe.Entities
{
    public class Node
    {
        [JsonProperty(PropertyName = "id")] public int Id { get; set; }
        [JsonProperty(PropertyName = "nlText")] public string NLText { get; set; }
        [JsonProperty(PropertyName = "enText")] public string ENText { get; set; }
        [JsonProperty(PropertyName = "deText")] public string DEText { get; set; }
        [JsonProperty(PropertyName = "active")] public bool Active { get; set; }
    }
}
