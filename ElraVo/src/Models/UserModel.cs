/*
 * Holds a user's account record as deserialized from JSON: identity, email confirmation, approval
 * flags and a stimulation mode.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class UserModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("privacy_approved")]
        public bool PrivacyApproved { get; set; }

        [JsonProperty("terms_of_use_approved")]
        public bool TermsOfUseApproved { get; set; }

        [JsonProperty("is_email_confirmed")]
        public bool IsEmailConfirmed { get; set; }

        /// <summary>
        /// Stays active when the payload omits stimulation_mode.
        /// </summary>
        [JsonProperty("stimulation_mode")]
        public string StimulationMode { get; set; } = "active";
    }
}
