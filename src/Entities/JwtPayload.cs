/*
 * Maps the claims of a decoded JSON Web Token payload onto properties through Json.NET names,
 * covering identity, enterprise, access point and a nested rights table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProMISe.Entities
{
    internal class JwtPayload
    {
        /// <summary>
        /// The jti claim is read as an integer here.
        /// </summary>
        [JsonProperty(PropertyName = "jti")] public int Id { get; set; }
        [JsonProperty(PropertyName = "refresh_token")] public string RefreshToken { get; set; }
        /// <summary>
        /// Exp and RefreshExp are long, which fits standard JWT expiry values in seconds since the
        /// Unix epoch.
        /// </summary>
        [JsonProperty(PropertyName = "exp")] public long Exp { get; set; }
        [JsonProperty(PropertyName = "refresh_exp")] public long RefreshExp { get; set; }
        [JsonProperty(PropertyName = "email")] public string Email { get; set; }
        [JsonProperty(PropertyName = "firstname")] public string Firstname { get; set; }
        [JsonProperty(PropertyName = "middlename")] public string Middlename { get; set; }
        [JsonProperty(PropertyName = "lastname")] public string Lastname { get; set; }
        [JsonProperty(PropertyName = "enterprise_id")] public int EnterpriseId { get; set; }
        [JsonProperty(PropertyName = "enterprise")] public string Enterprise { get; set; }
        [JsonProperty(PropertyName = "username")] public string Username { get; set; }
        [JsonProperty(PropertyName = "accesspoint")] public string Accesspoint { get; set; }
        /// <summary>
        /// Rights nests two string-keyed levels of string values.
        /// </summary>
        [JsonProperty(PropertyName = "rights")] public Dictionary<string, Dictionary<string, string>> Rights { get; set; }
    }
}
