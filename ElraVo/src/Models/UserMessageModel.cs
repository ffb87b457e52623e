/*
 * Models a chat message received as JSON, with its answer options, response limits and two loosely
 * typed payloads, plus the typed classes those payloads turn into. Newtonsoft fills the attributed
 * members first. The OnDeserialized hook then reads ActivityType and ResponseType to convert the
 * raw activity_state and response_value into one of the state or value classes. The typed property
 * stays unset when the type is not listed or parsing throws. The remaining classes hold derived
 * views: severity bands and a risk flag from Madrs scores, scheduling bounds measured from the
 * current clock, and checks on the media provider.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;

namespace ElraVo.Models
{
    public class UserMessageModel
    {
        [JsonProperty("id")]
        public string Id { get; set; } = "";

        [JsonProperty("text")]
        public string Text { get; set; } = "";

        [JsonProperty("type")]
        public string Type { get; set; } = "";

        [JsonProperty("media")]
        public MessageMediaContent Media;

        /// <summary>
        /// Defaults to default-options when the payload omits response_type, and NeedsResponse
        /// treats that value specially.
        /// </summary>
        [JsonProperty("response_type")]
        public string ResponseType { get; set; } = "default-options";

        [JsonProperty("options")]
        public IList<MessageResponseOptionModel> Options { get; set; }

        [JsonProperty("activity_type")]
        public string ActivityType { get; set; } = "base";

        [JsonProperty("response_options")]
        public IList<MessageResponseOptionModel> SelectedOptions { get; set; }

        /// <summary>
        /// Only the first selected entry counts, and an absent or empty response_options list
        /// yields null rather than throwing.
        /// </summary>
        public MessageResponseOptionModel SelectedOption
        {
            get
            {
                if (SelectedOptions != null && SelectedOptions.Count > 0)
                    return SelectedOptions[0];

                return null;
            }
        }

        /// <summary>
        /// A value of -1 means no limit was sent; ValidateNumResponses turns it into a floor of 1
        /// for the minimum and no ceiling for the maximum.
        /// </summary>
        [JsonProperty("min_num_responses")]
        public int MinNumResponses { get; set; } = -1;

        [JsonProperty("max_num_responses")]
        public int MaxNumResponses { get; set; } = -1;

        /// <summary>
        /// A count passes when it is at least the larger of MinNumResponses and 1, and either at
        /// most MaxNumResponses or the maximum is -1. With Min -1 and Max 3, counts 1 to 3 pass
        /// while 0 and 4 fail; with Min 2 and Max -1, 1 fails and 50 passes. Any other negative
        /// maximum rejects every count.
        /// </summary>
        public bool ValidateNumResponses(int numResponses)
        {
            return numResponses >= Math.Max(MinNumResponses, 1) && (numResponses <= MaxNumResponses || MaxNumResponses == -1);
        }

        public UserMessageModel RetryMessage { get; set; } = null;

        public bool HasResponded { get; set; } = false;

        /// <summary>
        /// The &amp;&amp; operator binds tighter than ||, so this is true when at least one option
        /// is selected or a typed ResponseValue exists; a raw response_value that failed to convert
        /// does not count.
        /// </summary>
        public bool HasResponse { get { return SelectedOptions != null && SelectedOptions.Count > 0 || ResponseValue != null; } }

        /// <summary>
        /// Any response type other than default-options always needs an answer, while
        /// default-options needs one only when there are options to pick from.
        /// </summary>
        public bool NeedsResponse { get { return !(ResponseType == "default-options") || (Options != null && Options.Count > 0); } }

        /// <summary>
        /// Raw response_value as Newtonsoft produced it for an object-typed member, either a string
        /// holding JSON or an already parsed object; ResponseValue receives the typed form after
        /// deserialization.
        /// </summary>
        [JsonProperty("response_value")]
        public object _responseValue { get; set; }
        public object ResponseValue { get; set; }

        /// <summary>
        /// Raw activity_state, in the same loose form as _responseValue; ActivityState receives the
        /// typed form after deserialization.
        /// </summary>
        [JsonProperty("activity_state")]
        public object _activity_state { get; set; }
        public object ActivityState { get; set; }

        /// <summary>
        /// A string is parsed as JSON text first, and anything else must already be a JObject or
        /// the cast throws. Activity types not listed leave ActivityState untouched. Every
        /// exception, including malformed JSON or a failed conversion, is swallowed, so a bad state
        /// never fails the whole message.
        /// </summary>
        private void DeserializeActivityState()
        {
            if (_activity_state != null)
            {
                try
                {
                    JObject jsonObject;
                    if (_activity_state is string)
                        jsonObject = JsonConvert.DeserializeObject<JObject>((string)_activity_state);
                    else
                        jsonObject = (JObject)_activity_state;

                    switch (ActivityType)
                    {
                        // The three schedule kinds share one state shape.
                        case "schedule-session":
                        case "schedule-item":
                        case "schedule-task":
                            // The ?. operator covers a string that parses to null, such as the
                            // JSON literal null, which leaves ActivityState null.
                            ActivityState = jsonObject?.ToObject<ScheduleActivityState>();
                            break;

                        case "game-nback":
                            ActivityState = jsonObject?.ToObject<GameActivityState>();
                            break;

                        case "timed":
                            ActivityState = jsonObject?.ToObject<TimedActivityState>();
                            break;

                        case "madrs":
                            ActivityState = jsonObject?.ToObject<MadrsActivityStateModel>();
                            break;

                        case "madrs-feedback":
                            ActivityState = jsonObject?.ToObject<MadrsFeedbackActivityState>();
                            break;
                    }
                }
                catch (ArgumentNullException) //Ignore the activity state if parsing failed
                { }
                catch (Exception) //Ignore the activity state if parsing failed
                { }
            }
        }

        /// <summary>
        /// Converts _responseValue in the same way as DeserializeActivityState, but keyed on
        /// ResponseType. Only datetime and free-text produce a typed ResponseValue; any other type,
        /// or any exception, leaves ResponseValue as it was.
        /// </summary>
        private void DeserializeResponseValue()
        {
            if (_responseValue != null)
            {
                try
                {
                    JObject jsonObject;
                    if (_responseValue is string)
                        jsonObject = JsonConvert.DeserializeObject<JObject>((string)_responseValue);
                    else
                        jsonObject = (JObject)_responseValue;

                    if (ResponseType == "datetime")
                    {
                        ResponseValue = jsonObject?.ToObject<DatetimeResponseValueModel>();
                    }
                    else if (ResponseType == "free-text")
                    {
                        ResponseValue = jsonObject?.ToObject<FreeTextResponseValueModel>();
                    }
                }
                catch (ArgumentNullException) //Ignore the response value if parsing failed
                { }
                catch (Exception) //Ignore the response value if parsing failed
                { }
            }
        }

        /// <summary>
        /// Newtonsoft calls this after every member of the message is populated, so ActivityType
        /// and ResponseType are already set wherever they appear in the JSON. The two conversions
        /// touch separate properties, so their order does not matter.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            DeserializeActivityState();
            DeserializeResponseValue();
        }
    }

    //Activity states
    public class GameActivityState
    {
        [JsonProperty("num_rounds")]
        public int NumRounds { get; set; }

        [JsonProperty("game_type")]
        public string GameType { get; set; }
    }

    /// <summary>
    /// Offsets arrive as seconds in private fields that Newtonsoft fills through their attributes.
    /// Each getter adds its offset to DateTimeOffset.Now at the moment it is read, so repeated
    /// reads move forward with the clock. For example, min_offset 600 gives now plus ten minutes,
    /// while a missing or zero value gives now plus five minutes.
    /// </summary>
    public class ScheduleActivityState
    {
        [JsonProperty("min_offset")]
        private int minOffset;

        public DateTimeOffset MinDatetime
        {
            get
            {
                if (minOffset <= 0)
                {
                    var defautOffset = TimeSpan.FromMinutes(5);
                    return DateTimeOffset.Now + defautOffset;
                }

                var offset = TimeSpan.FromSeconds(minOffset);
                return DateTimeOffset.Now + offset;
            }
        }

        /// <summary>
        /// A missing or non-positive max_offset falls back to one day ahead.
        /// </summary>
        [JsonProperty("max_offset")]
        private int maxOffset;

        public DateTimeOffset MaxDatetime
        {
            get
            {
                if (maxOffset <= 0)
                {
                    var defautOffset = TimeSpan.FromDays(1);
                    return DateTimeOffset.Now + defautOffset;
                }

                var offset = TimeSpan.FromSeconds(maxOffset);
                return DateTimeOffset.Now + offset;
            }
        }

        /// <summary>
        /// A missing or non-positive recommended_offset also falls back to one day ahead.
        /// </summary>
        [JsonProperty("recommended_offset")]
        private int recommendedOffset;

        public DateTimeOffset RecommendedDatetime
        {
            get
            {
                if (recommendedOffset <= 0)
                {
                    var defautOffset = TimeSpan.FromDays(1);
                    return DateTimeOffset.Now + defautOffset;
                }

                var offset = TimeSpan.FromSeconds(recommendedOffset);
                return DateTimeOffset.Now + offset;
            }
        }
    }

    public class TimedActivityState
    {
        [JsonProperty("length")]
        public int Length { get; set; }
    }

    public class MadrsActivityStateModel
    {
        [JsonProperty("question_texts")]
        public IList<MadrsQuestionTextModel> QuestionTexts { get; set; }

        [JsonProperty("question_backgrounds")]
        public IList<MadrsQuestionBackgroundModel> QuestionBackgrounds { get; set; }
    }

    public class MadrsFeedbackActivityState
    {
        [JsonProperty("madrs_results")]
        public IList<MadrsResultModel> MadrsResults { get; set; }
    }

    public class MadrsQuestionTextModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// Responses nest the same type, so each answer choice carries its own title and text.
        /// </summary>
        [JsonProperty("responses")]
        public IList<MadrsQuestionTextModel> Responses { get; set; }
    }

    public class MadrsQuestionBackgroundModel
    {
        [JsonProperty("url")]
        public string BackgroundUrl { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }
    }

    public class MadrsResultModel
    {
        private const int MAX_SCORE_MINIMAL_SEVERITY = 12;
        private const int MAX_SCORE_MILD_SEVERITY = 19;
        private const int MAX_SCORE_MODERATE_SEVERITY = 34;

        public enum MadrsSeverity
        {
            Minimal,
            Mild,
            Moderate,
            Severe
        }

        [JsonProperty("datetime")]
        public DateTimeOffset Datetime { get; set; }

        /// <summary>
        /// Same instant shifted to the running machine's local time zone.
        /// </summary>
        public DateTimeOffset DatetimeLocal { get { return Datetime.ToLocalTime(); } }

        [JsonProperty("total_score")]
        public int TotalScore { get; set; }

        /// <summary>
        /// Nine nullable item scores; the default keeps nine empty slots when the payload has no
        /// scores, and a null entry marks an item without a score.
        /// </summary>
        [JsonProperty("scores")]
        public int?[] Scores { get; set; } = new int?[9];

        [JsonProperty("seconds_spent")]
        public int SecondsSpent { get; set; }

        /// <summary>
        /// Uses TotalScore as sent, not recomputed from Scores, with inclusive upper bounds: up to
        /// 12 is Minimal, 13 to 19 Mild, 20 to 34 Moderate, and 35 or more Severe. Negative totals
        /// also fall into Minimal.
        /// </summary>
        public MadrsSeverity Severity
        {
            get
            {
                var score = TotalScore;
                if (score <= MAX_SCORE_MINIMAL_SEVERITY)
                {
                    return MadrsSeverity.Minimal;
                }
                else if (score <= MAX_SCORE_MILD_SEVERITY)
                {
                    return MadrsSeverity.Mild;
                }
                else if (score <= MAX_SCORE_MODERATE_SEVERITY)
                {
                    return MadrsSeverity.Moderate;
                }
                else
                {
                    return MadrsSeverity.Severe;
                }
            }
        }

        /// <summary>
        /// True only when the ninth item, at index 8, scored 4 or more. A null ninth score compares
        /// false, and the length check keeps a shorter array from the payload from throwing.
        /// </summary>
        public bool HasSuicidalRisk
        {
            get
            {
                if (Scores.Length >= 9)
                {
                    if (Scores[8] >= 4)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }

    //response option model
    public class MessageResponseOptionModel
    {
        /// <summary>
        /// These lowercase properties carry no attribute, so Newtonsoft binds them by property
        /// name.
        /// </summary>
        public string key { get; set; }
        public string text { get; set; }
        public int order { get; set; }
        public bool primary { get; set; }

        [JsonProperty("start_external")]
        public bool StartExternal { get; set; }

        [JsonProperty("media")]
        public MessageMediaContent Media;
    }

    public class MessageMediaContent
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        public bool IsVideo
        {
            get
            {
                return Provider == "youtube";
            }
        }

        /// <summary>
        /// Only youtube counts as video, but link and image-store are tappable as well; any other
        /// or missing provider is neither.
        /// </summary>
        public bool IsTappable
        {
            get
            {
                return (Provider == "youtube") || (Provider == "link") || (Provider == "image-store");
            }
        }

        [JsonProperty("provider")]
        public string Provider { get; set; }

        [JsonProperty("provider_id")]
        public string ProviderId { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("thumbnail_url")]
        public string ThumbnailUrl { get; set; }
    }

    //Values
    public class ConnectHeadsetResponseValueModel
    {
        [JsonProperty("connected")]
        public bool Connected { get; set; }

        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [JsonProperty("battery_level")]
        public int BatteryLevel { get; set; }

        [JsonProperty("error_code")]
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// Typed form of response_value when ResponseType is free-text.
    /// </summary>
    public class FreeTextResponseValueModel
    {
        [JsonProperty("free_text")]
        public string FreeText { get; set; }
    }

    /// <summary>
    /// Typed form of response_value when ResponseType is datetime.
    /// </summary>
    public class DatetimeResponseValueModel
    {
        [JsonProperty("datetime")]
        public DateTimeOffset Datetime { get; set; }
    }
}
