/*
 * Models a license plan from JSON as a small tree: the plan carries flags, a shop link, a list of
 * errors and payment data whose next payment has an amount, currency and time. Times are
 * DateTimeOffset values with Local properties that convert them to the device's local time zone
 * for display.
 */
using System;
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class LicensePlanModel
    {
        /// <summary>
        /// Null when the key is absent; compare each entry's Code with ErrorCodes.
        /// </summary>
        [JsonProperty("errors")]
        public System.Collections.Generic.IList<LicensePlanErrorModel>? Errors { get; set; }

        [JsonProperty("has_other_plans")]
        public bool HasOtherPlans { get; set; }

        [JsonProperty("is_subscription")]
        public bool IsSubscription { get; set; }

        [JsonProperty("managed_by")]
        public string? ManagedBy { get; set; }

        [JsonProperty("managed_by_other")]
        public bool ManagedByOther { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("payment")]
        public LicensePlanPaymentModel? Payment { get; set; }

        [JsonProperty("shop_link")]
        public string? ShopLink { get; set; }
    }

    public class LicensePlanErrorModel
    {
        public static class ErrorCodes
        {
            public const string PAYMENT_FAILED = "payment-failed";
        }

        [JsonProperty("code")]
        public string? Code { get; set; }

        [JsonProperty("datetime")]
        public DateTimeOffset DateTime { get; set; }

        /// <summary>
        /// Recomputed on each read, so it follows the device's current time zone.
        /// </summary>
        public DateTimeOffset LocalDateTime => DateTime.ToLocalTime();
    }

    public class LicensePlanPaymentModel
    {
        [JsonProperty("next")]
        public LicensePlanNextPaymentModel? Next { get; set; }
    }

    public class LicensePlanNextPaymentModel
    {
        /// <summary>
        /// Plain double with no scaling applied here; Currency names the currency it is in.
        /// </summary>
        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("currency")]
        public string? Currency { get; set; }

        [JsonProperty("datetime")]
        public DateTimeOffset DateTime { get; set; }

        public DateTimeOffset LocalDateTime => DateTime.ToLocalTime();
    }
}
