// Stand-in for Xamarin.CommunityToolkit.Effects.StatusBarEffect: the status bar colour and style a page asks for, as attached properties.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.Effects
{
    public enum StatusBarStyle
    {
        LightContent,
        DarkContent
    }

    public static class StatusBarEffect
    {
        /// <summary>
        /// Setting Color or Style only stores the value here; the toolkit also attaches the effect
        /// that restyles the status bar.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(StatusBarEffect), Color.Default);

        public static readonly BindableProperty StyleProperty =
            BindableProperty.CreateAttached("Style", typeof(StatusBarStyle), typeof(StatusBarEffect), default(StatusBarStyle));

        public static Color GetColor(BindableObject bindable) => (Color)bindable.GetValue(ColorProperty);

        public static void SetColor(BindableObject bindable, Color value) => bindable.SetValue(ColorProperty, value);

        public static StatusBarStyle GetStyle(BindableObject bindable) => (StatusBarStyle)bindable.GetValue(StyleProperty);

        public static void SetStyle(BindableObject bindable, StatusBarStyle value) => bindable.SetValue(StyleProperty, value);
    }
}
