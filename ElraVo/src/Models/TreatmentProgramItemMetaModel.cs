/*
 * Extra data attached to a treatment program item through its meta key: progress counts, a MADRS
 * improvement, feeling responses, order and cancellation URLs, a promoter-score flag and an owner
 * email.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class TreatmentProgramItemMetaModel
    {
        [JsonProperty("current")]
        public int Current { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }

        /// <summary>
        /// These JSON keys use hyphens, unlike the snake_case keys elsewhere.
        /// </summary>
        [JsonProperty("madrs-improvement")]
        public float MadrsImprovement { get; set; }

        [JsonProperty("feeling-response")]
        public Dictionary<string, string>? FeelingResponse { get; set; }

        [JsonProperty("order_num")]
        public int MadrsOrderNumber { get; set; }

        /// <summary>
        /// Defaults to an empty string so readers need no null check when the key is absent.
        /// </summary>
        [JsonProperty("order_url")]
        public string OrderUrl { get; set; } = "";

        [JsonProperty("cancellation_url")]
        public string CancellationUrl { get; set; } = "";

        [JsonProperty("ask_for_promoter_score")]
        public bool? ShouldAskForPromoterScore { get; set; }

        [JsonProperty("owner_email")]
        public string? LicenseInvitationOwnerEmail { get; set; }
    }
}
