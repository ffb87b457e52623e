/*
 * Describes one item of a treatment program from JSON, such as a chat session, alert or
 * questionnaire, with display texts, flags, duration, scheduling time, the user's session and a
 * meta block. Type is checked against the ItemTypes.All list through IsTypeSupported, and
 * IsCompleted depends only on whether a user session is present.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class TreatmentProgramItemModel
    {
        public static class ItemTypes
        {
            public const string CHAT_SESSION = "chat-session";
            public const string INVITE_FLOWNAUTS = "invite-flownauts";
            public const string PAYMENT_FAILED = "subscription-payment-failed";
            public const string ADHERENCE_ALERT = "adherence-alert";
            public const string ACTIVATION_PROGRESS = "activation-progress";
            public const string PRIVACY_POLICY = "privacy-policy";
            public const string MADRS = "madrs-questionnaire";
            public const string STIMULATION_RESET_AVAILABLE = "stimulation-reset-available-alert";
            public const string HEADSET_INVITATION = "license-member-invitation";
            public const string STIMULATION_INTRO = "intro-to-stimulation";

            /// <summary>
            /// Holds eight of the ten ItemTypes constants: STIMULATION_RESET_AVAILABLE and
            /// HEADSET_INVITATION are left out, so items of those types are not reported as
            /// supported by IsTypeSupported.
            /// </summary>
            public static readonly string[] All = new string[]
            {
                CHAT_SESSION,
                INVITE_FLOWNAUTS,
                PAYMENT_FAILED,
                ADHERENCE_ALERT,
                ACTIVATION_PROGRESS,
                PRIVACY_POLICY,
                MADRS,
                STIMULATION_INTRO
            };
        }

        /// <summary>
        /// Exact, case-sensitive match of Type against All; e.g. "madrs-questionnaire" gives true,
        /// while "license-member-invitation" or an empty Type gives false.
        /// </summary>
        public bool IsTypeSupported => Array.Exists(TreatmentProgramItemModel.ItemTypes.All, type => type == Type);

        /// <summary>
        /// String properties default to empty so a missing key leaves them non-null.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; } = "";

        [JsonProperty("type")]
        public string Type { get; set; } = "";

        [JsonProperty("session_type")]
        public string SessionType { get; set; } = "";

        [JsonProperty("title")]
        public string Title { get; set; } = "";

        [JsonProperty("description")]
        public string Description { get; set; } = "";

        [JsonProperty("background_image_url")]
        public string BackgroundImageUrl { get; set; } = "";

        [JsonProperty("is_dismissible")]
        public bool IsDismissible { get; set; }

        [JsonProperty("always_enabled")]
        public bool AlwaysEnabled { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }

        [JsonProperty("duration_hint")]
        public string DurationHint { get; set; } = "";

        [JsonProperty("icon")]
        public string? Icon { get; set; }

        [JsonProperty("user_session")]
        public UserSessionModel? UserSession { get; set; }

        /// <summary>
        /// True as soon as user_session is present, whatever that session holds.
        /// </summary>
        public bool IsCompleted => UserSession != null;

        [JsonProperty("color")]
        public string? Color { get; set; }

        [JsonProperty("date_scheduled")]
        public DateTimeOffset? DateScheduled { get; set; }

        public DateTimeOffset? LocalDateScheduled => DateScheduled?.ToLocalTime();

        [JsonProperty("meta")]
        public TreatmentProgramItemMetaModel? Meta { get; set; }
    }
}
