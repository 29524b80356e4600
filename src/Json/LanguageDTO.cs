/*
 * JSON shape of a language with an id, name and locale.
 */
using Newtonsoft.Json;

namespace ProMISe.Json
{
    public class LanguageDTO
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "locale")]
        public string Locale { get; set; }

        /// <summary>
        /// For example, Id 2, Name "Dutch" and Locale "nl" give "Id 2, Name Dutch, Locale nl".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id {0}, Name {1}, Locale {2}", Id, Name, Locale);
        }
    }
}
