using System.Globalization;
using ElraVo.Localization;
using Xamarin.Forms;

[assembly: Dependency(typeof(ElraVo.Droid.Localize))]
namespace ElraVo.Droid
{
    public class Localize: ILocalize
    {
        public void SetSupportedLocale()
        {
            LangUtils.SetLocale(GetCurrentCultureInfo());
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            // Java writes locales as "en_US", .NET as "en-US"; a null locale string becomes empty.
            string androidLocale = Java.Util.Locale.Default.ToString()?.Replace("_", "-") ?? "";
            return LangUtils.GetCultureInfoFromString(ConvertAndroidToDotNetLanguage(androidLocale));
        }

        private string ConvertAndroidToDotNetLanguage(string androidLanguage)
        {

            string netLanguage = androidLanguage;
            switch (androidLanguage)
            {
                // Android keeps the old "in" code for Indonesian where .NET uses "id".
                case "in-ID":
                    netLanguage = "id-ID"; // "We support the Indonesian language and Android calls that 'in-ID',instead of the normal one .NET calls 'id-ID'
                    break;
                // Swiss German is mapped to Swiss Standard German; any other locale passes through
                // unchanged.
                case "gsw-CH":
                    netLanguage = "de-CH"; // A weird case where Swiss German will default to this
                    break;
            }

            return netLanguage;
        }
    }
}
