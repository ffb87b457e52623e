/*
 * One week of a stimulation schedule: nullable start and end times with local views, its index and
 * the sessions in that week.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class StimulationScheduleWeekModel
    {
        [JsonProperty("week_start_datetime")]
        public DateTimeOffset? WeekStartDate { get; set; }
        /// <summary>
        /// Null-conditional, so a missing start time gives null instead of throwing.
        /// </summary>
        public DateTimeOffset? LocalWeekStartDate => WeekStartDate?.ToLocalTime();

        [JsonProperty("week_end_datetime")]
        public DateTimeOffset? WeekEndDate { get; set; }
        public DateTimeOffset? LocalWeekEndDate => WeekEndDate?.ToLocalTime();

        [JsonProperty("week_index")]
        public int WeekIndex { get; set; }

        [JsonProperty("sessions")]
        public IList<StimulationScheduleSessionModel> Sessions { get; set; } = new List<StimulationScheduleSessionModel>();
    }
}
