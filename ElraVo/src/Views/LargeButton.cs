using System;
using Xamarin.Forms;

namespace ElraVo.Views
{
    /// <summary>
    /// The app's rounded button. Its colour comes from NormalBackgroundColor (the palette's
    /// FlowGreenDarkColor unless set); while IsActivityIndicatorVisible is true it shows as busy
    /// and takes no clicks.
    /// </summary>
    public class LargeButton : Button
    {
        /// <summary>
        /// How long a button with PreventDoubleClicking stays disabled after a click.
        /// </summary>
        const int DoubleClickInterval = 1000;

        public static readonly BindableProperty NormalBackgroundColorProperty = BindableProperty.Create("NormalBackgroundColor", typeof(Color), typeof(LargeButton), Color.Default, BindingMode.OneWay, null, NormalBackgroundColorPropertyChanged);

        public Color NormalBackgroundColor
        {
            get { return (Color)GetValue(NormalBackgroundColorProperty); }
            set { SetValue(NormalBackgroundColorProperty, value); }
        }

        static void NormalBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((LargeButton)bindable).BackgroundColor = (Color)newValue;
        }

        public static readonly BindableProperty IsExtraLargeProperty = BindableProperty.Create("IsExtraLarge", typeof(bool), typeof(LargeButton), false, BindingMode.OneWay, null, IsExtraLargePropertyChanged);

        public bool IsExtraLarge
        {
            get { return (bool)GetValue(IsExtraLargeProperty); }
            set { SetValue(IsExtraLargeProperty, value); }
        }

        static void IsExtraLargePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((LargeButton)bindable).HeightRequest = (bool)newValue ? 60 : 50;
        }

        /// <summary>
        /// Marks a button that shows its busy state; IsActivityIndicatorVisible switches it.
        /// </summary>
        public static readonly BindableProperty HasActivityIndicatorProperty = BindableProperty.Create("HasActivityIndicator", typeof(bool), typeof(LargeButton), false);

        public bool HasActivityIndicator
        {
            get { return (bool)GetValue(HasActivityIndicatorProperty); }
            set { SetValue(HasActivityIndicatorProperty, value); }
        }

        public static readonly BindableProperty IsActivityIndicatorVisibleProperty = BindableProperty.Create("IsActivityIndicatorVisible", typeof(bool), typeof(LargeButton), false, BindingMode.OneWay, null, IsActivityIndicatorVisiblePropertyChanged);

        public bool IsActivityIndicatorVisible
        {
            get { return (bool)GetValue(IsActivityIndicatorVisibleProperty); }
            set { SetValue(IsActivityIndicatorVisibleProperty, value); }
        }

        static void IsActivityIndicatorVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((LargeButton)bindable).IsEnabled = !(bool)newValue;
        }

        /// <summary>
        /// Off unless set: a click then disables the button for DoubleClickInterval, so a second
        /// tap while the first one is handled is ignored.
        /// </summary>
        public static readonly BindableProperty PreventDoubleClickingProperty = BindableProperty.Create("PreventDoubleClicking", typeof(bool), typeof(LargeButton), false);

        public bool PreventDoubleClicking
        {
            get { return (bool)GetValue(PreventDoubleClickingProperty); }
            set { SetValue(PreventDoubleClickingProperty, value); }
        }

        /// <summary>
        /// The chat input views' send button, which shows an arrow instead of a text.
        /// </summary>
        public static readonly BindableProperty IsSendButtonProperty = BindableProperty.Create("IsSendButton", typeof(bool), typeof(LargeButton), false, BindingMode.OneWay, null, IsSendButtonPropertyChanged);

        public bool IsSendButton
        {
            get { return (bool)GetValue(IsSendButtonProperty); }
            set { SetValue(IsSendButtonProperty, value); }
        }

        static void IsSendButtonPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((LargeButton)bindable).Text = (bool)newValue ? ">" : "";
        }

        public LargeButton()
        {
            TextColor = Color.White;
            BorderWidth = 1;
            CornerRadius = 25;
            HeightRequest = 50;
            SetDynamicResource(NormalBackgroundColorProperty, "FlowGreenDarkColor");

            // Subscribed before any handler from XAML, so the button is disabled before the page's
            // handler runs.
            Clicked += LargeButton_Clicked;
        }

        void LargeButton_Clicked(object sender, EventArgs e)
        {
            if (!PreventDoubleClicking)
            {
                return;
            }

            IsEnabled = false;
            Device.StartTimer(TimeSpan.FromMilliseconds(DoubleClickInterval), () =>
            {
                // A button that went busy meanwhile stays disabled until its indicator is hidden.
                IsEnabled = !IsActivityIndicatorVisible;
                return false;
            });
        }
    }
}
