/*
 * Interface for choosing a supported locale and reading the current culture.
 */
using System.Globalization;

namespace ElraVo.Localization
{
    public interface ILocalize
    {
        void SetSupportedLocale();

        CultureInfo GetCurrentCultureInfo();
    }
}
