/*
 * Start screen that sends the user to login or account creation by pushing pages onto the
 * navigation stack. Account creation goes through onboarding first when Config.ShowOnboarding is
 * set. Five taps on the slogan open a debug menu.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.Views;
using ElraVo.Pages.DebugPage;

namespace ElraVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : BasePage
    {
        //Used to enable the debug menu
        int sloganClickCount = 0;

        public StartPage()
        {
            
            InitializeComponent();

            HideNavigationBar();
            NavigationPage.SetBackButtonTitle(this, "");
        }
        

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The label gets the API URL, then is taken out of the layout each time the page
            // appears, so it is never shown.
            DebugLabel.Text = Config.MainApiUrl;
            Stack.Children.Remove(DebugLabel);
        }

        private void LoginButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new LoginPage());
        }

        private void CreateAccountButton_Clicked(object sender, EventArgs e)
        {
            if (Config.ShowOnboarding)
            {
                Navigation.PushAsync(new OnboardingPage());
                // Returning here keeps CreateAccountPage from also being pushed.
                return;
            }


            Navigation.PushAsync(new CreateAccountPage());
        }
        void Slogan_Clicked(System.Object sender, System.EventArgs e)
        {
            sloganClickCount++;

            if (sloganClickCount >= 5)
            {
                Navigation.PushAsync(new DebugMenuPage());
                // Resetting means five more taps are needed: taps one to four do nothing, and tap
                // five opens the menu again.
                sloganClickCount = 0;
            }
        }
    }
}
