/*
 * Describes a treatment session template and a user's instance of it, as deserialized from JSON,
 * with the instance also exposing its start and stop times in local time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElraVo.Models
{
	public class TreatmentSessionModel
	{
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("background_image_url")]
        public string BackgroundImageUrl { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

    }

    public class UserSessionModel
	{
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("session")]
        public TreatmentSessionModel Session { get; set; }

        [JsonProperty("status")]
        public string Status {get;set;}

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("stimulation_started")]
        public bool StimulationStarted { get; set; }

        [JsonProperty("date_started")]
        public DateTimeOffset DateStartedUtc { get; set; }

        /// <summary>
        /// Nullable, so a payload without date_stopped leaves this null.
        /// </summary>
        [JsonProperty("date_stopped")]
        public DateTimeOffset? DateStoppedUtc { get; set; }

        /// <summary>
        /// Converts the stored instant to the running machine's local time zone.
        /// </summary>
        public DateTimeOffset DateStartedLocal { get { return DateStartedUtc.ToLocalTime(); } }

        /// <summary>
        /// Substitutes DateTimeOffset.MinValue for a missing stop date before converting, so the
        /// result is never null. Check DateStoppedUtc.HasValue to tell a missing date from a real
        /// one.
        /// </summary>
        public DateTimeOffset DateStoppedLocal { get { return DateStoppedUtc.GetValueOrDefault(DateTimeOffset.MinValue).ToLocalTime(); } }
	}
}
