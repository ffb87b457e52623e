using System;
using ElraVo.Managers;
using Xamarin.Forms;
using FormsPage = Xamarin.Forms.Page;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace ElraVo.Pages
{
    /// <summary>
    /// Base for screens: turns off the built-in iOS safe area and pads by hand, and reports each
    /// screen view by type name.
    /// </summary>
    public abstract class BasePage : ContentPage
    {
        public bool UseBottomSafeAreaiOS { get; set; }

        protected BasePage() : base()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The automatic safe area is switched off so UpdateSafeAreaiOS alone controls the
                // padding.
                iOSPage.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), false);
                PropertyChanged += BasePage_PropertyChanged;
            }
        }

		protected override void OnAppearing()
        {
            base.OnAppearing();
            App.AppManager.TrackingManager.TrackScreenShown(GetType().Name);
        }

        void BasePage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SafeAreaInsets")
            {
                UpdateSafeAreaiOS(iOSPage.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>()));
            }
        }

        protected virtual void UpdateSafeAreaiOS(Thickness insets)
        {
            if(UseBottomSafeAreaiOS)
            {
                // The bottom inset is read again from the page and scaled up, e.g. an inset of 34
                // gives 40.8.
                insets.Bottom = iOSPage.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>()).Bottom * 1.2;
            }
            else
            {
                insets.Bottom = 0;
            }

            // Top padding is at least 20 when no navigation bar is shown; a taller inset is kept
            // as is.
            if (insets.Top <= 20 && !NavigationPage.GetHasNavigationBar(this))
            {
                insets.Top = 20;
                // Pages that do not show the top bar should be padded by the size of the status bar.
            }
            
            if (Math.Abs(insets.Bottom) < .01)
            {
                insets.Bottom = -0.001;
                // Making the padding exactly 0 will cause the system to apply the safe area insets. 
                // Setting it to something really close to 0 fixes the problem.
            }

            // Horizontal padding is always 0; only top and bottom insets are applied.
            Padding = new Thickness(0, insets.Top, 0, insets.Bottom);
        }

        protected void HideNavigationBar()
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
