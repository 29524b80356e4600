/*
 * Defines the stored event record, queried through the Table() of its Entity base, and the Failure
 * shape that is serialized to JSON. List and Count split rows on IsDraft, and only the non-draft
 * list is ordered, by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProMISe.Database.Entities;
using SQLite;

namespace ProMISe.Entities
{
    /// <summary>
    /// Service visit of the a Mobile Worker
    /// </summary>
    public class EventEntity : Entity<EventEntity>, Database.Entities.IEntity
    {
        public bool IsDraft { get; set; }
        public string Description { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int OperatorTime { get; set; }
        public string Path { get; set; }
        public int TreeVersion { get; set; }

        public static List<EventEntity> List(bool draft = false)
        {
            // Drafts come back in whatever order the table query yields.
            if (draft)
                return Table().Where(e => e.IsDraft).ToList();

            return Table().Where(e => !e.IsDraft).OrderBy(e => e.Id).ToList();
        }
            
        public static int Count(bool draft = false)
        {
            if (draft)
                return Table().Count(e => e.IsDraft);

            return Table().Count(e => !e.IsDraft);
        }

        /// <summary>
        /// Produces a multi-line dump with one field per line and a trailing newline. A null
        /// StartTime or EndTime prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return "Id: " + this.Id +
                   "\nIsDraft: " + this.IsDraft +
                   "\nDescription: " + this.Description +
                   "\nStartTime: " + this.StartTime +
                   "\nEndTime: " + this.EndTime +
                   "\nOperatorTime: " + this.OperatorTime +
                   "\nPath: " + this.Path +
                   "\nTreeVersion: " + this.TreeVersion + "\n";
        }
    }

    /// <summary>
    /// Failure registered on an event
    /// </summary>
    public class Failure
    {
        /// <summary>
        /// JSON names differ from the property names: UserId is written as registered, Company as
        /// companyId, Photos as imageStrings and Description as comment.
        /// </summary>
        [JsonProperty(PropertyName = "registered")] public int? UserId { get; set; }
        [JsonProperty(PropertyName = "companyId")] public string Company { get; set; }
        [JsonProperty(PropertyName = "imageStrings")] public string[] Photos { get; set; }
        [JsonProperty(PropertyName = "startDateTime")]
        public string StartDateTime { get; set; }
        [JsonProperty(PropertyName = "endDateTime")]
        public string EndDateTime { get; set; }
        [JsonProperty(PropertyName = "comment")] public string Description { get; set; }
        [JsonProperty(PropertyName = "path")] public string Path { get; set; }
        [JsonProperty(PropertyName = "operatorTime")] public int OperatorTime { get; set; }
        /// <summary>
        /// Status is 1 unless it is set otherwise.
        /// </summary>
        [JsonProperty(PropertyName = "status")] public int Status { get; set; } = 1;
    }
}
