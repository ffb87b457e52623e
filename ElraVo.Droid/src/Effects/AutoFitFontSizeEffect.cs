/*
 * Android side of the effect registered as ElraVo.AutoFitFontSizeEffect. On attach, it reads the
 * minimum and maximum font sizes attached to the element. When they form a valid range, it turns
 * on Android's uniform auto-size in sp with a step of one. Detaching undoes nothing.
 */
using Android.Graphics;
using Android.Text;
using Android.Widget;
using Android.Content;
using FF = ElraVo.Effects;
using AttributeSet = Android.Util.IAttributeSet;
using D = System.Diagnostics.Debug;
using Xamarin.Forms.Platform.Android;
using Acr.UserDialogs;
using Java.Lang;
using Xamarin.Forms;

[assembly: ResolutionGroupName("ElraVo")]
[assembly: ExportEffect(typeof(ElraVo.Droid.Effects.AutoFitFontSizeEffect), "AutoFitFontSizeEffect")]
namespace ElraVo.Droid.Effects
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class AutoFitFontSizeEffect : PlatformEffect
    {
        protected override void OnAttached()
        {

            // If the control is not a TextView, the cast yields null and the effect does nothing.
            TextView textView = (Control as TextView);

            if (textView != null)
            {
                if (FF.AutoFitFontSizeEffectParameters.GetMinFontSize(Element) == 0 && FF.AutoFitFontSizeEffectParameters.GetMaxFontSize(Element) == 0)
                {
                    return;
                }

                // The casts truncate fractions, so 12.7 becomes 12.
                int minFontSizeInSp = (int)FF.AutoFitFontSizeEffectParameters.GetMinFontSize(Element);
                int maxFontSizeInSp = (int)FF.AutoFitFontSizeEffectParameters.GetMaxFontSize(Element);

                // A range such as min 12 with max 12, or min 20 with max 10, is rejected because
                // auto-size needs max above min.
                if (maxFontSizeInSp <= minFontSizeInSp)
                {
                    return;
                }

                textView.SetAutoSizeTextTypeUniformWithConfiguration(
                    minFontSizeInSp,
                    maxFontSizeInSp,
                    1, // default value (no reason to change)
                    (int)Android.Util.ComplexUnitType.Sp);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
