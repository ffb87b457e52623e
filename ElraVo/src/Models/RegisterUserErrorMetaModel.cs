/*
 * Holds a registration error's value_key and error_code as public fields; ErrorCodes lists the
 * known error_code strings, UNKNOWN among them.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class RegisterUserErrorMetaModel
    {
        public static class ErrorCodes
        {
            public const string UNKNOWN = "unknown";
            public const string INVALID_EMAIL = "invalid-email";
            public const string TOO_SHORT_PASSWORD = "too-short-password";
            public const string TOO_COMMON_PASSWORD = "too-common-password";
        }

        [JsonProperty("value_key")]
        public string? ValueKey;

        [JsonProperty("error_code")]
        public string? ErrorCode;
    }
}
