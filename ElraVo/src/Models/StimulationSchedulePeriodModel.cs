/*
 * Holds a stimulation schedule period: weekly caps for intensive and maintenance sessions, the
 * number of intensive weeks and the list of weeks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class StimulationSchedulePeriodModel
    {
        [JsonProperty("max_num_intensive_per_week")]
        public int MaxNumIntensivePerWeek { get; set; }

        [JsonProperty("max_num_maintenance_per_week")]
        public int MaxNumMaintenancePerWeek { get; set; }

        [JsonProperty("num_intensive_weeks")]
        public int NumIntensiveWeeks { get; set; }

        /// <summary>
        /// Starts as an empty list, so a missing weeks key leaves it empty rather than null.
        /// </summary>
        [JsonProperty("weeks")]
        public IList<StimulationScheduleWeekModel> Weeks { get; set; } = new List<StimulationScheduleWeekModel>();
    }
}
