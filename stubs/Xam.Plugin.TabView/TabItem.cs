// Stand-in for Xam.Plugin.TabView.TabItem: a tab's header text and look, and its content.
using Xamarin.Forms;

namespace Xam.Plugin.TabView
{
    public class TabItem : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(TabItem));

        public static readonly BindableProperty HeaderTabTextFontSizeProperty =
            BindableProperty.Create(nameof(HeaderTabTextFontSize), typeof(double), typeof(TabItem), -1d);

        public static readonly BindableProperty HeaderTabTextFontFamilyProperty =
            BindableProperty.Create(nameof(HeaderTabTextFontFamily), typeof(string), typeof(TabItem));

        public static readonly BindableProperty HeaderTextColorProperty =
            BindableProperty.Create(nameof(HeaderTextColor), typeof(Color), typeof(TabItem), Color.Default);

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public double HeaderTabTextFontSize
        {
            get => (double)GetValue(HeaderTabTextFontSizeProperty);
            set => SetValue(HeaderTabTextFontSizeProperty, value);
        }

        public string HeaderTabTextFontFamily
        {
            get => (string)GetValue(HeaderTabTextFontFamilyProperty);
            set => SetValue(HeaderTabTextFontFamilyProperty, value);
        }

        public Color HeaderTextColor
        {
            get => (Color)GetValue(HeaderTextColorProperty);
            set => SetValue(HeaderTextColorProperty, value);
        }

        public View Content { get; set; }
    }
}
