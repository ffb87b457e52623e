/*
 * Describes seat membership from JSON: a nullable member list plus a count of available seats,
 * with each member carrying an email, status, type and an is_caller flag.
 */
using System;
using Newtonsoft.Json;

namespace ElraVo.Models;

public class SeatsModel
{
    [JsonProperty("members")]
    public System.Collections.Generic.IList<SeatMemberModel>? Members { get; set; }

    [JsonProperty("num_available")]
    public int NumAvailable { get; set; }
}

public class SeatMemberModel
{
    /// <summary>
    /// Expected Status values; the property itself is a free string.
    /// </summary>
    public static class Statuses
    {
        public const string PENDING = "pending";
        public const string ACTIVE = "active";
        public const string EXPIRED = "expired";
    }

    /// <summary>
    /// Expected Type values.
    /// </summary>
    public static class Types
    {
        public const string OWNER = "owner";
        public const string MEMBER = "member";
    }

    [JsonProperty("email")]
    public string? Email { get; set; }

    [JsonProperty("is_caller")]
    public bool IsCaller { get; set; }

    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("type")]
    public string? Type { get; set; }
}
