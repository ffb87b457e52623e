/*
 * Details why starting stimulation was blocked: a block_type expected to be one of the BlockTypes
 * reasons, plus an optional subscription flag, fix URL and firmware update description.
 */
using Newtonsoft.Json;

namespace ElraVo.Models;

public class InitStimulationErrorMetaModel
{
    public static class BlockTypes
    {
        public const string DEVICE_DISABLED = "device-disabled";
        public const string DEVICE_BLACKLISTED = "device-blacklisted";
        public const string FIRMWARE_OUTDATED = "needs-firmware-update";
        public const string USER_STIMULATION_LIMIT = "user-stimulation-limit";
        public const string NO_LICENSE = "no-license";
        public const string LICENSE_EXPIRED = "license-expired";
        public const string LICENSE_TOO_MANY_MEMBERS = "license-too-many-members";
    }

    [JsonProperty("block_type")]
    public string? BlockType;

    /// <summary>
    /// Nullable bool, so an absent key stays null rather than false.
    /// </summary>
    [JsonProperty("is_subscription")]
    public bool? IsSubscription;

    [JsonProperty("fix_url")]
    public string? FixUrl;

    [JsonProperty("firmware_update")]
    public FirmwareUpdateModel? FirmwareUpdate { get; set; }
}
