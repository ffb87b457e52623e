/*
 * Holds a single JSON flag, activated_now, as a public field.
 */
using Newtonsoft.Json;

namespace ElraVo.Models;

public class InitStimulationLicenseModel
{
    [JsonProperty("activated_now")]
    public bool ActivatedNow;
}
