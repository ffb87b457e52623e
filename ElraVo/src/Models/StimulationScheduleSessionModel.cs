/*
 * Wraps one scheduled session's status string from JSON.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class StimulationScheduleSessionModel
    {
        [JsonProperty("status")]
        public string? Status { get; set; }
    }
}
