/*
 * Json.NET target for configuration values: demo login details, auth server URL, endpoint and API
 * paths, service endpoint and paths, and the database file name. Every property is private but
 * marked JsonProperty, so Json.NET can still fill it. No code in this class reads the values. Each
 * JSON key is spelled exactly like its property.
 */
using Newtonsoft.Json;

namespace ProMISe.Json
{
    internal class Config
    {
        [JsonProperty(PropertyName = "DemoPromiseUrl")]
        private string DemoPromiseUrl { get; set; }

        [JsonProperty(PropertyName = "DemoEnterprise")]
        private string DemoEnterprise { get; set; }

        [JsonProperty(PropertyName = "DemoUser")]
        private string DemoUser { get; set; }

        [JsonProperty(PropertyName = "DemoUserPassword")]
        private string DemoUserPassword { get; set; }

        [JsonProperty(PropertyName = "AuthUrl")]
        private string AuthUrl { get; set; }

        [JsonProperty(PropertyName = "AuthEndpoint")]
        private string AuthEndpoint { get; set; }

        [JsonProperty(PropertyName = "AuthApiPath")]
        private string AuthApiPath { get; set; }

        [JsonProperty(PropertyName = "AuthApiVersionPath")]
        private string AuthApiVersionPath { get; set; }

        [JsonProperty(PropertyName = "PromiseEndPoint")]
        private string PromiseEndPoint { get; set; }

        [JsonProperty(PropertyName = "PromiseApiPath")]
        private string PromiseApiPath { get; set; }

        [JsonProperty(PropertyName = "PromiseVersionPath")]
        private string PromiseVersionPath { get; set; }

        [JsonProperty(PropertyName = "DatabaseFile")]
        private string DatabaseFile { get; set; }
    }
}
