/*
 * Describes the JSON payload that Newtonsoft.Json maps onto these properties by the name in each
 * JsonProperty attribute, covering store version strings, image ids, a tree version, a title and a
 * list of theme entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProMISe
{
    public class AppInitDTO
    {
        [JsonProperty(PropertyName = "storeVersionIos")]
        public string StoreVersionIOS { get; set; }

        [JsonProperty(PropertyName = "storeVersionAndroid")]
        public string StoreVersionAndroid { get; set; }

        /// <summary>
        /// Nullable, so an absent or null JSON value stays null instead of becoming 0.
        /// </summary>
        [JsonProperty(PropertyName = "imageLogoId")]
        public int? ImageLogoId { get; set; }

        [JsonProperty(PropertyName = "imageBackgroundId")]
        public int? ImageBackgroundId { get; set; }

        [JsonProperty(PropertyName = "imageSplashId")]
        public int? ImageSplashId { get; set; }

        /// <summary>
        /// Non-nullable, so when the key is missing it keeps the default value 0.
        /// </summary>
        [JsonProperty(PropertyName = "activeTreeVersion")]
        public int ActiveTreeVersion { get; set; }

        [JsonProperty(PropertyName = "userAccesspoint")]
        public string UserAccesspoint { get; set; }

        [JsonProperty(PropertyName = "logoUrl")]
        public string LogoUrl { get; set; }

        [JsonProperty(PropertyName = "maxPhotos")]
        public int? MaxPhotos { get; set; }
        
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "theme")]
        public List<StyleDTO> Theme { get; set; }
    }
    
    /// <summary>
    /// One theme entry, read as a plain pair of strings; nothing here checks either string.
    /// </summary>
    public class StyleDTO
    {
        [JsonProperty(PropertyName = "style")]
        public string Style { get; set; }
        
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
