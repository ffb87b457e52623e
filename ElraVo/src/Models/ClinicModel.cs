/*
 * Plain JSON-mapped record of a clinic's identity and contact details, nested in
 * ClinicConnectionModel and ClinicianModel; every property is nullable, so a missing key leaves it
 * null.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class ClinicModel
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("email")]
        public string? Email { get; set; }

        [JsonProperty("phone_number")]
        public string? PhoneNumber { get; set; }

        [JsonProperty("street_address")]
        public string? StreetAddress { get; set; }

        [JsonProperty("post_code")]
        public string? PostCode { get; set; }

        [JsonProperty("city")]
        public string? City { get; set; }

        /// <summary>
        /// Stored as sent; no format is checked here.
        /// </summary>
        [JsonProperty("country_code")]
        public string? CountryCode { get; set; }
    }
}
