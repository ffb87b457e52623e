/*
 * Pairs a license key with its optional plan details, both from JSON.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class LicenseModel
    {
        [JsonProperty("key")]
        public string? Key { get; set; }

        [JsonProperty("plan")]
        public LicensePlanModel? Plan { get; set; }
    }
}
