/*
 * Represents a connection to a clinic as read from JSON: the clinic, the inviting clinician, a
 * status string and timestamps with local-time views.
 */
using System;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class ClinicConnectionModel
    {
        /// <summary>
        /// Expected Status strings; Status is a plain string, so unlisted values still deserialize.
        /// </summary>
        public static class ConnectionStatuses
        {
            public const string PENDING = "pending";
            public const string ACTIVE = "active";
            public const string INACTIVE = "inactive";
            public const string DISMISSED = "dismissed";
        }

        [JsonProperty("clinic")]
        public ClinicModel? Clinic { get; set; }

        [JsonProperty("invited_by")]
        public ClinicianModel? Clinician { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("date_created")]
        public DateTimeOffset DateCreated { get; set; }

        public DateTimeOffset LocalDateCreated => DateCreated.ToLocalTime();

        [JsonProperty("date_joined")]
        public DateTimeOffset? DateJoined { get; set; }

        /// <summary>
        /// Falls back to DateCreated when date_joined is absent, so this never returns null and
        /// shows the creation time instead.
        /// </summary>
        public DateTimeOffset LocalDateJoined => (DateJoined ?? DateCreated).ToLocalTime();
    }
}
