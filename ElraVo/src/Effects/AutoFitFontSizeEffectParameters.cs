/*
 * Defines two attached double properties that a label in XAML can carry, with static Get and Set
 * accessors in the form Xamarin.Forms looks up by name for attached properties.
 */
using Xamarin.Forms;

namespace ElraVo.Effects
{
    /// <summary>
    /// The font size range, in sp, that the platform's AutoFitFontSizeEffect fits a label's text
    /// into. Both left at 0 means unset.
    /// </summary>
    public static class AutoFitFontSizeEffectParameters
    {
        public static readonly BindableProperty MinFontSizeProperty = BindableProperty.CreateAttached("MinFontSize", typeof(double), typeof(AutoFitFontSizeEffectParameters), 0d);

        /// <summary>
        /// Shares the 0 default with MinFontSize, so setting only one of the two still leaves the
        /// other unset.
        /// </summary>
        public static readonly BindableProperty MaxFontSizeProperty = BindableProperty.CreateAttached("MaxFontSize", typeof(double), typeof(AutoFitFontSizeEffectParameters), 0d);

        /// <summary>
        /// Unboxes straight to double, so a label that never had the property set reads the 0
        /// default.
        /// </summary>
        public static double GetMinFontSize(BindableObject view)
        {
            return (double)view.GetValue(MinFontSizeProperty);
        }

        public static void SetMinFontSize(BindableObject view, double value)
        {
            view.SetValue(MinFontSizeProperty, value);
        }

        public static double GetMaxFontSize(BindableObject view)
        {
            return (double)view.GetValue(MaxFontSizeProperty);
        }

        public static void SetMaxFontSize(BindableObject view, double value)
        {
            view.SetValue(MaxFontSizeProperty, value);
        }
    }
}
