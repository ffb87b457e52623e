/*
 * Tells when registration attempts reset and how many remain; the count is nullable, so an absent
 * key stays null rather than 0.
 */
using System;
using Newtonsoft.Json;

namespace ElraVo.Models;

public class RegisterLicenseOwnerErrorMetaModel
{
    [JsonProperty("attempts_reset_datetime")]
    public DateTimeOffset AttemptsResetDatetime { get; set; }

    public DateTimeOffset LocalAttemptsResetDatetime => AttemptsResetDatetime.ToLocalTime();

    [JsonProperty("num_attempts_remaining")]
    public int? NumAttemptsRemaining;
}
