/*
 * JSON shape of a tree node for one version and enterprise. It holds a default name, a
 * description, and the active and object flags.
 */
using Newtonsoft.Json;

namespace ProMISe.Json
{
    public class TreeNodeDTO
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// This is separate from Id; TreeNodeTranslationDTO carries a NodeId and Version of the
        /// same kind.
        /// </summary>
        [JsonProperty(PropertyName = "nodeId")]
        public int NodeId { get; set; }

        [JsonProperty(PropertyName = "version")]
        public int Version { get; set; }

        [JsonProperty(PropertyName = "enterpriseId")]
        public int EnterpriseId { get; set; }

        [JsonProperty(PropertyName = "defaultName")]
        public string DefaultName { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        [JsonProperty(PropertyName = "object")]
        public bool Object { get; set; }
    }
}
