/*
 * JSON shape of a translated node name, pairing NodeId and Version with a LanguageId, an
 * enterprise and the Name text.
 */
using Newtonsoft.Json;

namespace ProMISe.Json
{
    public class TreeNodeTranslationDTO
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "nodeId")]
        public int NodeId { get; set; }

        [JsonProperty(PropertyName = "version")]
        public int Version { get; set; }

        [JsonProperty(PropertyName = "enterpriseId")]
        public int EnterpriseId { get; set; }

        [JsonProperty(PropertyName = "languageId")]
        public int LanguageId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
