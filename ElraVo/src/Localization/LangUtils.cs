using System.Globalization;

namespace ElraVo.Localization
{
    public static class LangUtils
    {
        private const string FallbackLanguage = "en";

        public static CultureInfo GetCurrentUiCulture()
        {
            return Lang.Culture ?? CultureInfo.CurrentUICulture;
        }

        public static void SetLocale(CultureInfo ci)
        {
            Lang.Culture = ci;
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }

        /// <summary>
        /// Takes a .NET culture name such as "en-US". A name .NET doesn't know falls back to its
        /// language part ("xx-YY" gives "xx"), and when that is unknown too, to English.
        /// </summary>
        public static CultureInfo GetCultureInfoFromString(string netLanguage)
        {
            try
            {
                return new CultureInfo(netLanguage ?? "");
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(netLanguage.Split('-')[0]);
                }
                catch (CultureNotFoundException)
                {
                    return new CultureInfo(FallbackLanguage);
                }
            }
        }
    }
}
