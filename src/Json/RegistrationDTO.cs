/*
 * JSON shape of a registration. It holds an enterprise, start and end times as strings, a comment
 * and path, and the ids of the registrator, corrector, removal requester, parent registration and
 * alarm. It also carries a tree version, and template values and solution as untyped objects.
 * Nullable ints let those fields travel as null. Initializers set Id to -1, Status to 1, Property
 * to 0 and Percentage to 50 on new objects and whenever the payload omits them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProMISe.Json
{
    public class RegistrationDTO
    {
        [JsonProperty(PropertyName = "enterpriseId")]
        public int EnterpriseId { get; set; }

        [JsonProperty(PropertyName = "startDateTime")]
        public string StartDateTime { get; set; }

        [JsonProperty(PropertyName = "endDateTime")]
        public string EndDateTime { get; set; }

        [JsonProperty(PropertyName = "comment")]
        public string Comment { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "operatorTime")]
        public int? OperatorTime { get; set; }

        [JsonProperty(PropertyName = "registratorId")]
        public int RegistratorId { get; set; }

        [JsonProperty(PropertyName = "correctorId")]
        public int? CorrectorId { get; set; }

        /// <summary>
        /// The C# name differs from its JSON key, which is "removalRequestedId".
        /// </summary>
        [JsonProperty(PropertyName = "removalRequestedId")]
        public int? RemovalRequestedById { get; set; }

        [JsonProperty(PropertyName = "treeVersion")]
        public int? TreeVersion { get; set; }

        [JsonProperty(PropertyName = "parentRegistrationId")]
        public int? ParentRegistrationId { get; set; }

        /// <summary>
        /// The elements are typed as object, so Json.NET fills them with its own token or primitive
        /// values when reading.
        /// </summary>
        [JsonProperty(PropertyName = "templateValues")]
        public List<object> TemplateValues { get; set; }

        [JsonProperty(PropertyName = "solution")]
        public object SolutionDTO { get; set; }

        [JsonProperty(PropertyName = "alarmId")]
        public int? AlarmId { get; set; }

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; } = -1;

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; } = 1;

        /// <summary>
        /// Although nullable, this starts at 0, so it is null only when set so or when the payload
        /// sends null.
        /// </summary>
        [JsonProperty(PropertyName = "property")]
        public int? Property { get; set; } = 0;

        [JsonProperty(PropertyName = "percentage")]
        public int Percentage { get; set; } = 50;
    }
}
