using Newtonsoft.Json;

namespace ProMISe.Droid.Json
{
    /// <summary>
    /// The server's answer to a registration: its new id and a status such as "ERROR" or
    /// "NOT_ALLOWED".
    /// </summary>
    public class RegistrationResponseDTO
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
    }
}
