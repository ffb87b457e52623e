using Xamarin.Forms;

namespace ElraVo.Effects
{
    /// <summary>
    /// Add this effect to a Label if you want to auto fit the font size. Note that your label needs the width size to be set as MinimumWidth instead of the Width property and that your label has word wrap set.
    /// 
    ///    &lt;Label ...>
    ///       &lt;Label.Effects>
    ///           &lt;local:AutoFitFontSizeEffect />
    ///       &lt;/Label.Effects>
    ///    &lt;/Label>
    /// </summary>
    public class AutoFitFontSizeEffect : RoutingEffect
    {
        /// <summary>
        /// Must match the platform effect's resolution group plus effect name, otherwise nothing is
        /// applied.
        /// </summary>
        public AutoFitFontSizeEffect() : base ("ElraVo.AutoFitFontSizeEffect")
        {
        }
    }
}
