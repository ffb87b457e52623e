/*
 * Describes a firmware release from JSON as public fields: whether it is required, its version
 * strings, optional texts, a checksum and the URL of the firmware zip.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class FirmwareUpdateModel
    {
        [JsonProperty("required")]
        public bool Required;

        [JsonProperty("version")]
        public string Version = null!;

        [JsonProperty("version_name")]
        public string VersionName = null!;

        [JsonProperty("title")]
        public string? Title;

        [JsonProperty("description")]
        public string? Description;

        [JsonProperty("checksum")]
        public long Checksum;

        [JsonProperty("firmware_zip_url")]
        public string FirmwareZipUrl = null!;
    }
}
