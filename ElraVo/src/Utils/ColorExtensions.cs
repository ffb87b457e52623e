/*
 * Converts a Color to "#AARRGGBB", or "#RRGGBB" when alpha is left out.
 */
using Xamarin.Forms;

namespace ElraVo.Utils
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Return an RGB hex string from a Color
        /// </summary>
        public static string ToHexString(this Color color, bool outputAlpha = true)
        {
            string hex = "#";

            if (outputAlpha)
                hex += ToHexComponent(color.A);

            return hex + ToHexComponent(color.R) + ToHexComponent(color.G) + ToHexComponent(color.B);
        }

        internal static string ToHexComponent(double value)
        {
            // Components are 0–1 doubles scaled by 255 and truncated, then written as two
            // uppercase hex digits: 0.5 gives 127, "7F".
            return string.Format("{0:X2}", (int)(value * 255));
        }


    }
}
