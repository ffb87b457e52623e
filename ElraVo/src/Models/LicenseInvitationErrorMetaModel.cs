/*
 * Two JSON-mapped classes for a license invitation error: the meta object holds an action string
 * and license info giving the connection type (owner or member), a status and an owner email.
 */
using Newtonsoft.Json;

namespace ElraVo.Models;

public class LicenseInvitationErrorLicenseInfo
{
    public static class ConnectionTypes
    {
        public const string OWNER = "owner";
        public const string MEMBER = "member";
    }

    [JsonProperty("connection_type")]
    public string? ConnectionType;

    [JsonProperty("status")]
    public string? Status;

    [JsonProperty("owner_email")]
    public string? OwnerEmail;
}

public class LicenseInvitationErrorMetaModel
{
    [JsonProperty("action")]
    public string? Action;

    [JsonProperty("license")]
    public LicenseInvitationErrorLicenseInfo? License;
}
