/*
 * Holds stimulation settings from JSON and maps the mode string to the headset's stimulation mode
 * enum.
 */
using System;
using Newtonsoft.Json;
using HeadsetStimulationModes = ElraVo.Headset.HeadsetStimulationModes;

namespace ElraVo.Models
{
    public class StimulationParametersModel
    {
        [JsonProperty("mode")]
        public string? Mode { get; set; }

        /// <summary>
        /// Nullable, so an absent order_num stays null.
        /// </summary>
        [JsonProperty("order_num")]
        public int? StimulationOrderNumber { get; set; }

        [JsonProperty("ask_for_pain_rating")]
        public bool? ShouldAskForPainRating { get; set; }

        /// <summary>
        /// Matches exact strings; any unlisted mode, null included, falls back to Active, e.g.
        /// "high" gives Active, while "none" throws instead of returning a mode.
        /// </summary>
        public HeadsetStimulationModes GetHeadsetStimulationMode()
        {
            return Mode switch
            {
                "low-active" => HeadsetStimulationModes.LowActive,
                "zero" => HeadsetStimulationModes.Zero,
                "sham" => HeadsetStimulationModes.Sham,
                "none" => throw new Exception("User should not stimulate (StimulationMode is NONE)"),
                _ => HeadsetStimulationModes.Active
            };
        }
    }
}
