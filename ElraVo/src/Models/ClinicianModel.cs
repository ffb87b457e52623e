/*
 * JSON-mapped record of a clinician, used as the invited_by entry of a clinic connection and
 * carrying its own nested clinic; every other property is a nullable string.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class ClinicianModel
    {
        [JsonProperty("honorific")]
        public string? Honorific { get; set; }

        [JsonProperty("first_name")]
        public string? FirstName { get; set; }

        [JsonProperty("last_name")]
        public string? LastName { get; set; }

        [JsonProperty("email")]
        public string? Email { get; set; }

        [JsonProperty("phone_number")]
        public string? PhoneNumber { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("clinic")]
        public ClinicModel? Clinic { get; set; }
    }
}
