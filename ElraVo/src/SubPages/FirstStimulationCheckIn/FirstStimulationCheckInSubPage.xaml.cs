/*
 * A check-in sub page where the user picks one of five discomfort levels and then submits it. The
 * tap handlers store the choice in selectedPainRating, and the Next handlers read it. The two
 * lowest levels are sent at once. The other three first reveal explanation content, and the button
 * is rewired so the next click sends the rating. Sending posts a StimulationPainRatingModel
 * through the main API client, then presents the splash sub page, or dismisses this page on
 * ApiClientException.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.FirstStimulationCheckIn
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirstStimulationCheckInSubPage : BaseSubPage
    {
        /// <summary>
        /// Rating string of the last tapped option. It stays empty until a tap, and Next remains
        /// disabled until one happens.
        /// </summary>
        private string selectedPainRating = "";
        
		public FirstStimulationCheckInSubPage()
		{
			InitializeComponent();

            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = false;
            AllowNativeBackButton = false;
            UseBottomSafeAreaiOS = true;
            Title = ElraVo.Localization.Lang.FirstStimulation_Checkin_Toolbar;
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;

            // Only UpdateButtonsState, or the explanation step after a click, enables Next again.
            NextButton.IsEnabled = false;
            
            // These labels stay hidden unless the chosen rating is one of the three higher levels.
            YourAnswer.IsVisible = false;
            WhyIsThat.IsVisible = false;
            Because_1.IsVisible = false;
            Because_2.IsVisible = false;
        }

        /// <summary>
        /// Every tap handler calls this before setting exactly one option as checked, so the five
        /// options act as a single-choice group.
        /// </summary>
        void UpdateButtonsState(string rating)
        {
            selectedPainRating = rating;
            NextButton.IsEnabled = true;
        }
        
        void NotUncomfortable_Tapped(System.Object sender, System.EventArgs e)
        {
            UpdateButtonsState("not-uncomfortable");

            NotUncomfortableOption.IsChecked = true;
            LittleUncomfortableOption.IsChecked = false;
            UncomfortableOption.IsChecked = false;
            VeryUncomfortableOption.IsChecked = false;
            ExtremelyUncomfortableOption.IsChecked = false;
        }

        void LittleUncomfortable_Tapped(System.Object sender, System.EventArgs e)
        {
            UpdateButtonsState("little-uncomfortable");
            
            NotUncomfortableOption.IsChecked = false;
            LittleUncomfortableOption.IsChecked = true;
            UncomfortableOption.IsChecked = false;
            VeryUncomfortableOption.IsChecked = false;
            ExtremelyUncomfortableOption.IsChecked = false;
        }

        void Uncomfortable_Tapped(System.Object sender, System.EventArgs e)
        {
            UpdateButtonsState("uncomfortable");
            
            NotUncomfortableOption.IsChecked = false;
            LittleUncomfortableOption.IsChecked = false;
            UncomfortableOption.IsChecked = true;
            VeryUncomfortableOption.IsChecked = false;
            ExtremelyUncomfortableOption.IsChecked = false;
        }

        void VeryUncomfortable_Tapped(System.Object sender, System.EventArgs e)
        {
            UpdateButtonsState("very-uncomfortable");
            
            NotUncomfortableOption.IsChecked = false;
            LittleUncomfortableOption.IsChecked = false;
            UncomfortableOption.IsChecked = false;
            VeryUncomfortableOption.IsChecked = true;
            ExtremelyUncomfortableOption.IsChecked = false;
        }

        void ExtremelyUncomfortable_Tapped(System.Object sender, System.EventArgs e)
        {
            UpdateButtonsState("extremely-uncomfortable");
            
            NotUncomfortableOption.IsChecked = false;
            LittleUncomfortableOption.IsChecked = false;
            UncomfortableOption.IsChecked = false;
            VeryUncomfortableOption.IsChecked = false;
            ExtremelyUncomfortableOption.IsChecked = true;
        }

        void NextButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Only these two strings submit immediately. For example, "uncomfortable" takes the
            // else branch and shows the explanation instead.
            if (selectedPainRating == "not-uncomfortable" || selectedPainRating == "little-uncomfortable")
            {
                SendResponse(selectedPainRating);
            }
            else
            {
                ShowPainExplanationContent();
                NextButton.Text = ElraVo.Localization.Lang.FirstStimulation_Checkin_Done;

                // Swapping handlers makes the second click run CloseButton_Clicked and submit.
                // Without the removal, both handlers would fire on that click.
                NextButton.Clicked -= NextButton_Clicked;
                NextButton.Clicked += CloseButton_Clicked;
            }
        }

        void CloseButton_Clicked(object sender, System.EventArgs e)
        {
            SendResponse(selectedPainRating);
        }

        async void ShowPainExplanationContent()
        {
            // Waits 250 ms before changing any visibility.
            await Task.WhenAll(Task.Delay(250));

            YourAnswer.IsVisible = true;
            
            NextButton.IsEnabled = true;

            // Hides every option except the selected one. For "very-uncomfortable", only
            // VeryUncomfortableOption stays visible.
            if (selectedPainRating != "not-uncomfortable") { NotUncomfortableOption.IsVisible = false; }
            if (selectedPainRating != "little-uncomfortable") { LittleUncomfortableOption.IsVisible = false; }
            if (selectedPainRating != "uncomfortable") { UncomfortableOption.IsVisible = false; }
            if (selectedPainRating != "very-uncomfortable") { VeryUncomfortableOption.IsVisible = false; }
            if (selectedPainRating != "extremely-uncomfortable") { ExtremelyUncomfortableOption.IsVisible = false; }

            WhyIsThat.IsVisible = true;
            Because_1.IsVisible = true;
            Because_2.IsVisible = true;
        }

        async Task SendResponse(string painRating)
        {
            try
            {
                // The rating string is wrapped in a model and sent through SetUserFeature.
                var model = new StimulationPainRatingModel(painRating);
                await App.AppManager.MainApiClient.SetUserFeature(model);
                
                // Navigation runs only after the API call returns. If ParentContainer is null, the
                // page stays where it is.
                ParentContainer?.PresentSubPage(new ElraVo.SubPages.FirstStimulationCheckIn.FirstStimulationCheckInSplashSubPage(), ElraVo.Views.SubPageTransition.SlideHorizontal);
            }
            catch (ApiClientException)
            {
                // An ApiClientException dismisses this page instead of showing the splash. Other
                // exception types are not caught here.
                if (ParentContainer != null)
                {
                    await ParentContainer.DismissCurrentSubPage(ElraVo.Views.SubPageTransition.SlideHorizontal);
                }
            }
        }
    }
}
