/*
 * JSON shape of a link from a parent node id to a child node id. The link carries its own id, a
 * tree version, an enterprise and a NodeOrder value.
 */
using Newtonsoft.Json;

namespace ProMISe.Json
{
    public class TreeLinkDTO
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "parentId")]
        public int ParentId { get; set; }

        [JsonProperty(PropertyName = "childId")]
        public int ChildId { get; set; }

        [JsonProperty(PropertyName = "version")]
        public int Version { get; set; }

        [JsonProperty(PropertyName = "enterpriseId")]
        public int EnterpriseId { get; set; }

        [JsonProperty(PropertyName = "nodeOrder")]
        public int NodeOrder { get; set; }
    }
}
