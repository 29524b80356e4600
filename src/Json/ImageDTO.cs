/*
 * JSON shape of an image exchanged as a base64 string, together with its enterprise and its date
 * and format as strings.
 */
using Newtonsoft.Json;

namespace ProMISe.Json
{
    public class ImageDTO
    {
        [JsonProperty(PropertyName = "enterpriseId")]
        public int EnterpriseId { get; set; }

        [JsonProperty(PropertyName = "dateAdded")]
        public string DateAdded { get; set; }

        [JsonProperty(PropertyName = "fileFormat")]
        public string FileFormat { get; set; }

        [JsonProperty(PropertyName = "base64String")]
        public string Base64String { get; set; }

        /// <summary>
        /// Stays -1 unless the payload carries an id.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; } = -1;

        /// <summary>
        /// Like Id, this defaults to -1 when the payload has no registrationId.
        /// </summary>
        [JsonProperty(PropertyName = "registrationId")]
        public int RegistrationId { get; set; } = -1;
    }
}
