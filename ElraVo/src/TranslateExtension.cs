/*
 * A XAML markup extension that looks up its Text key in the Lang resources for the device culture.
 * The culture is fetched once through DependencyService and shared by all instances.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.Localization;

namespace ElraVo
{
    // You exclude the 'Extension' suffix when using in Xaml markup
    [ContentProperty("Text")]
    public class TranslateExtension: IMarkupExtension
    {
        private const string ResourceId = "ElraVo.Localization.Lang";

        public TranslateExtension()
        {
            // The static culture is set by the first instance only; later instances reuse it.
            if (systemCultureInfo == null) {
                systemCultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() =>
            new ResourceManager(ResourceId, typeof(ElraVo.Localization.LangUtils).GetTypeInfo().Assembly));

        private static CultureInfo systemCultureInfo;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            // A missing resource makes GetString return null, so the key text itself is shown
            // instead.
            var translation = ResMgr.Value.GetString(Text, systemCultureInfo);
            if (translation == null) {
                translation = Text;
            }


            return translation;
        }
    }
}
