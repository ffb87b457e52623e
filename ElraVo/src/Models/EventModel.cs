/*
 * Logged event record whose members are named exactly like their JSON keys, so it maps without
 * JsonProperty attributes.
 */
namespace ElraVo.Models
{
    public class EventModel
    {
        /// <summary>
        /// Expected values of type.
        /// </summary>
        public static class EventTypes
        {
            public const string STIMULATION = "stimulation";
            public const string TINGLE = "tingle";
            public const string STIMULATION_IN_CLINIC = "stimulation-in-clinic";
            public const string DEVICE_FIRMWARE_UPDATED = "device-firmware-updated";
        }

        public string user { get; set; } = null!;
        public string event_id { get; set; } = null!;
        public string? device { get; set; }
        public string type { get; set; } = null!;
        /// <summary>
        /// Kept as a string, so no date parsing or time-zone conversion happens here.
        /// </summary>
        public string date_logged { get; set; } = null!;
        public float value { get; set; }
        /// <summary>
        /// Untyped payload; its shape is not fixed by this class.
        /// </summary>
        public object? data { get; set; }
    }
}
