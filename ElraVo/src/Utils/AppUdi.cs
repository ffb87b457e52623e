/*
 * Builds a device identifier string from the app version: a GTIN-14 made of a fixed prefix, the
 * zero-padded major version and a computed check digit, then the full version string, as "(01)
 * gtin (8031) version".
 */
using System;
using System.Linq;
using Xamarin.Essentials;

namespace ElraVo.Utils
{
    public static class AppUdi
    {
        public const string BASIC_UDI = "731458FL-APPYU";

        public static string GetFullUdi()
        {
            var majorVersion = GetMajorVersionPadded();
            var productIdentifier = $"0731458800{majorVersion}";
            var checkDigit = CalculateGtin14CheckDigit(productIdentifier);
            var gtin14 = $"{productIdentifier}{checkDigit}";
            var version = VersionTracking.CurrentVersion;
            var fullUdi = $"(01) {gtin14} (8031) {version}";

            return fullUdi;
        }

        static string GetMajorVersionPadded()
        {
            var majorVersion = VersionTracking.CurrentVersion.Split('.').FirstOrDefault();

            // Version "2.4.1" gives "002"; a major part longer than three digits is kept whole,
            // which lengthens the GTIN.
            return majorVersion == null ? "001" : majorVersion.PadLeft(3, '0');
        }

        public static int CalculateGtin14CheckDigit(string gtin14WithoutCheckDigit)
        {
            var sum = 0;

            foreach (var index in Enumerable.Range(0, gtin14WithoutCheckDigit.Length))
            {
                var digit = (int)char.GetNumericValue(gtin14WithoutCheckDigit[index]);
                var weight = index % 2 == 0 ? 3 : 1;

                sum += digit * weight;
            }

            // Weights alternate 3 and 1 from the left; a sum ending in 0 gives 10, which maps to
            // check digit 0.
            var result = 10 - (sum % 10);

            return result == 10 ? 0 : result;
        }
    }
}
