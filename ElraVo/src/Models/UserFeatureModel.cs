/*
 * Represents a user's answer to a feature prompt as a key, a string-to-string value map and a
 * response time. Each subclass builds one fixed-key answer: its constructor sets Key from its
 * private KEY, stores the given value under its public VALUE_KEY and stamps DateResponded with the
 * current time in UTC.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElraVo.Models;

public class UserFeatureModel
{
    [JsonProperty("key")]
    public string? Key;

    [JsonProperty("value")]
    public Dictionary<string, string>? Value;

    [JsonProperty("date_responded")]
    public DateTimeOffset DateResponded { get; set; }
}

public class ActivationFeelingModel : UserFeatureModel
{
    public static class Values
    {
        public const string MUCH_BETTER = "much-better";
        public const string LITTLE_BETTER = "little-better";
        public const string SAME = "same";
        public const string WORSE = "worse";
        public const string MUCH_WORSE = "much-worse";
    }

    private const string KEY = "activation-completed-feeling";
    public const string VALUE_KEY = "feeling";

    /// <summary>
    /// Any string is accepted; the Values constants are the expected inputs. E.g. new
    /// ActivationFeelingModel(Values.SAME) gives Key activation-completed-feeling and Value
    /// {feeling: same}.
    /// </summary>
    public ActivationFeelingModel(string value)
    {
        Key = KEY;
        Value = new Dictionary<string, string>()
        {
            { VALUE_KEY, value }
        };
        DateResponded = DateTimeOffset.Now.ToUniversalTime();
    }
}


public class StimulationPainRatingModel : UserFeatureModel
{
    public static class Values
    {
        public const string NOT_UNCOMFORTABLE = "not-uncomfortable";
        public const string LITTLE_UNCOMFORTABLE = "little-uncomfortable";
        public const string UNCOMFORTABLE = "uncomfortable";
        public const string VERY_UNCOMFORTABLE = "very-uncomfortable";
        public const string EXTREMELY_UNCOMFORTABLE = "extremely-uncomfortable";
    }

    private const string KEY = "rate-stimulation";
    public const string VALUE_KEY = "rating";

    /// <summary>
    /// Same pattern with key rate-stimulation and value name rating, e.g. Values.UNCOMFORTABLE
    /// gives Value {rating: uncomfortable}.
    /// </summary>
    public StimulationPainRatingModel(string value)
    {
        Key = KEY;
        Value = new Dictionary<string, string>()
        {
            { VALUE_KEY, value }
        };
        DateResponded = DateTimeOffset.Now.ToUniversalTime();
    }
}
