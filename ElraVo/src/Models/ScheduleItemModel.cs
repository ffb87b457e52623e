/*
 * A scheduled item with type, completion and reminder flags, texts and a scheduled time; id has no
 * attribute and so maps to a JSON key of the same lowercase name.
 */
using System;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class ScheduleItemModel
    {
        public string? id { get; set; }

        [JsonProperty("item_type")]
        public string? ItemType { get; set; }

        [JsonProperty("completed")]
        public bool Completed { get; set; }

        [JsonProperty("remind")]
        public bool Remind { get; set; }

        [JsonProperty("title")]
        public string? Title { get; set; }

        [JsonProperty("text")]
        public string? Text { get; set; }

        [JsonProperty("date_scheduled")]
        public DateTimeOffset DateScheduled { get; set; }

        /// <summary>
        /// Local-time view of DateScheduled, recomputed on each read.
        /// </summary>
        public DateTimeOffset LocalDateScheduled => DateScheduled.ToLocalTime();
    }
}
