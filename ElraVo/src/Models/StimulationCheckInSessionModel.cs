/*
 * Groups the check-in sessions around a stimulation: an optional during session and an optional
 * post session, the latter with a minimum stimulation duration; both wrap a TreatmentSessionModel
 * under the JSON key session.
 */
using Newtonsoft.Json;

namespace ElraVo.Models;

public class StimulationCheckInSessionsModel
{
    [JsonProperty("during")]
    public DuringStimulationCheckInSessionModel? During { get; set; }

    [JsonProperty("post")]
    public PostStimulationCheckInSessionModel? Post { get; set; }
}

public class DuringStimulationCheckInSessionModel
{
    [JsonProperty("session")]
    public TreatmentSessionModel? TreatmentSession { get; set; }
}

public class PostStimulationCheckInSessionModel
{
    [JsonProperty("session")]
    public TreatmentSessionModel? TreatmentSession { get; set; }

    [JsonProperty("min_stimulation_duration")]
    public int MinStimulationDuration { get; set; }
}
