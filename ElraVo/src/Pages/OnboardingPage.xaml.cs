/*
 * Runs a paged onboarding carousel over OnboardingItemViewModel.OnboardingItems. The back controls
 * step one page backward and leave the page from the first item. The next button steps forward and
 * opens account creation from the last item.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.Localization;
using ElraVo.ViewModels;
using FFImageLoading.Svg.Forms;
using ElraVo.Views;
using PanCardView;

namespace ElraVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage : BasePage
    {
        /// <summary>
        /// Mirrors Carousel.SelectedIndex, and each handler changes both together.
        /// </summary>
        private int onboardingItemIndex = 0;

        public OnboardingPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetHasNavigationBar(this, false);

            Carousel.ItemsSource = OnboardingItemViewModel.OnboardingItems;
            Carousel.SelectedIndex = onboardingItemIndex;

            BindingContext = OnboardingItemViewModel.OnboardingItems[Carousel.SelectedIndex];
        }

        private async void BackButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Dims the button briefly as press feedback before navigating.
            await BackButton.FadeTo(0.5, 50);
            if (Carousel.SelectedIndex == 0)
            {
                await Navigation.PopAsync();
            }
            else
            {
                Carousel.SelectedIndex--;
                onboardingItemIndex--;

                BackButton.FadeTo(1, 50);
            }
        }

        /// <summary>
        /// Returning true suppresses the default back action, so the hardware back key pages
        /// backward instead of leaving at once.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Carousel.SelectedIndex == 0)
            {
                Navigation.PopAsync();
            }
            else
            {
                Carousel.SelectedIndex--;
                onboardingItemIndex--;
            }

            return true;
        }

        private async void NextButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // With three items, index 2 pushes account creation rather than advancing.
            if (Carousel.SelectedIndex == OnboardingItemViewModel.OnboardingItems.Count - 1)
            {
                await Navigation.PushAsync(new CreateAccountPage());
            }
            else
            {
                Carousel.SelectedIndex++;
                onboardingItemIndex++;
            }
        }
    }
}
