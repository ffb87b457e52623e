using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ElraVo.Utils
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            switch (input)
            {
                // Null and empty both return an empty string instead of throwing.
                case null: return string.Empty;
                case "": return string.Empty;
                default: return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }

        /// <summary>
        /// Throws on null. Example: "HTTPRequestId" gives "http-request-id"; an uppercase run stays
        /// joined until its last letter precedes a lowercase one.
        /// </summary>
        public static string ToKebabCase(this string source)
        {
            if (source.Length == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            for (var i = 0; i < source.Length; i++)
            {
                if (char.IsLower(source[i]))
                {
                    sb.Append(source[i]);
                    continue;
                }

                if (i == 0)
                {
                    sb.Append(char.ToLower(source[i]));
                    continue;
                }

                if (char.IsLower(source[i - 1]))
                {
                    sb.Append("-");
                    sb.Append(char.ToLower(source[i]));
                    continue;
                }

                // Inside an uppercase run, or at the end of the string, no hyphen is added.
                if (i + 1 == source.Length || char.IsUpper(source[i + 1]))
                {
                    sb.Append(char.ToLower(source[i]));
                    continue;
                }

                sb.Append("-");
                sb.Append(char.ToLower(source[i]));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Removes the specified suffix from the end of a string. If it doesn't end with the suffix the string is returned unchanged.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static string RemoveFromEnd(this string s, string suffix)
        {
            // Uses culture-sensitive EndsWith; an empty suffix always matches and returns the
            // string unchanged.
            if (!s.EndsWith(suffix))
                return s;
            return s.Substring(0, s.Length - suffix.Length);
        }

        /// <returns><c>true</c>, if string is neither null nor empty, <c>false</c> otherwise.</returns>
        public static bool HasValue(this string s) => !string.IsNullOrEmpty(s);

        /// <summary>
        /// Checks if email address is a company email by checking if it ends with one of the company's mail domains
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsFlowEmailAddress(this string s) => s.EndsWith("@mail-one.example") ||
                                                                s.EndsWith("@mail-two.example") ||
                                                                s.EndsWith("@mail-three.example");

        /// <summary>
        /// Formats a unix time. E.g. 1596634490 == "2020-08-05 13:41:30"
        /// </summary>
        public static string FormatUnixTime(this string s)
        {
            // int.Parse throws on non-numeric input and limits times to the Int32 range, up to
            // 2038-01-19.
            var unixTimeInSeconds = int.Parse(s);
            var dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeInSeconds).ToLocalTime();
            // The result is in device local time, so the example in the summary holds only for a
            // UTC+2 device.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss",
                                     CultureInfo.InvariantCulture);
        }
    }
}
