/*
 * Describes a course from JSON: display data, enabled and locked flags, the list of session items
 * and the index of the last completed one, from which IsCompleted is derived.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class CourseModel
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("key")]
        public string? Key { get; set; }

        [JsonProperty("title")]
        public string? Title { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("locked")]
        public bool Locked { get; set; }

        [JsonProperty("sessions")]
        public IList<TreatmentProgramItemModel>? Sessions { get; set; }

        [JsonProperty("background_image_url")]
        public string? BackgroundImageUrl { get; set; }

        [JsonProperty("thumbnail_image_url")]
        public string? ThumbnailImageUrl { get; set; }

        [JsonProperty("color")]
        public string? Color { get; set; }

        [JsonProperty("completed_index")]
        public int CompletedIndex { get; set; }

        /// <summary>
        /// True only when the completed index points at the last session: with 5 sessions,
        /// completed_index 4 gives 5 == 4 + 1 and true, while 3 gives false; a null Sessions list
        /// gives false.
        /// </summary>
        public bool IsCompleted => Sessions != null && Sessions.Count == CompletedIndex + 1;
    }
}
