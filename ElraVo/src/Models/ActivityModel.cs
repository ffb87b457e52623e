/*
 * Holds one activity entry read from JSON by Newtonsoft.Json, mapping snake_case keys onto C#
 * properties.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class ActivityModel
    {
        [JsonProperty("started")]
        public bool Started { get; set; }

        [JsonProperty("title")]
        public string? Title { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("duration")]
        public double Duration { get; set; }

        /// <summary>
        /// The JSON key in_overview maps to this differently named property.
        /// </summary>
        [JsonProperty("in_overview")]
        public bool DisplayInOverview { get; set; }
    }
}
