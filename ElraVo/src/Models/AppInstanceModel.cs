/*
 * Describes the running app instance; only AppId has an explicit JSON name, so the other three
 * properties serialize under their C# names.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class AppInstanceModel
    {
        [JsonProperty("app_id")]
        public string AppId { get; set; } = null!;
        public string AppVersion { get; set; } = null!;
        public string Platform { get; set; } = null!;
        public string? FcmToken { get; set; }
    }
}
