/*
 * A popup that offers to reset the stimulation schedule. Reset calls the API; on success this
 * popup closes and the accepted popup opens in the same parent container, and on failure an alert
 * is shown and the button is restored. Skip tells the API to dismiss this overview item, then
 * closes the popup and informs the popups manager whatever the outcome. The isDisappearing flag is
 * set before each self-initiated dismissal so OnDisappearing does not dismiss the page a second
 * time.
 */
using System;
using ElraVo.Localization;
using ElraVo.Managers;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Color = Xamarin.Forms.Color;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationResetAvailablePopup : BaseSubPage
    {

        private bool isDisappearing = false;

        public StimulationResetAvailablePopup()
        {
            this.InitializeComponent();
            this.BindingContext = this;

            this.ShowToolbarMenuButton = false;
            this.AllowNativeBackButton = false;
            this.DimBackground = true;

            // Stimulation button in toolbar
            this.ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        public override void OnDisappearing()
        {
            // Once the flag is set, later disappearing events do nothing, so only one dismissal
            // happens.
            if (this.isDisappearing == false)
            {
                this.isDisappearing = true;
                base.OnDisappearing();
                this.Dismiss(SubPageTransition.SlideVertical);
            }
        }

        private async void ResetButton_Clicked(object sender, EventArgs e)
        {
            // Only the failure path hides the spinner, because on success this popup is replaced.
            ResetButton.IsActivityIndicatorVisible = true;

            try
            {
                await App.AppManager.MainApiClient.ResetStimulationSchedule();
                SetUpSuccessPopup();
            }
            catch (Exception ex)
            {
                await Alert.ShowFromException(ex);
                ResetButton.IsActivityIndicatorVisible = false;
                ResetButton.Text = Lang.StimulationResetAvailableModal_Button_Reset;
            }
        }

        private async void SetUpSuccessPopup()
        {
            if (ParentContainer == null)
            {
                return;
            }
            // The container is held locally so it is still at hand after this popup dismisses
            // itself; without one, the method returns and this popup stays as it is.
            var parentContainer = ParentContainer;
            isDisappearing = true;
            await this.Dismiss(SubPageTransition.SlideVertical);

            await parentContainer.PresentSubPage(new StimulationResetAvailableAcceptedPopup(), SubPageTransition.SlideVertical);
        }

        private async void SkipButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                string itemId = "stimulation-reset-available-alert";
                await App.AppManager.MainApiClient.DismissOverviewItem(itemId);
            }
            catch (Exception ex)
            {
                await Alert.ShowFromException(ex);
            }
            finally
            {
                // This runs in finally, so the popup closes and the manager is told it is no
                // longer presenting even when the API call failed.
                isDisappearing = true;
                await this.Dismiss(SubPageTransition.SlideVertical);

                App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.StimulationResetAvailable);
            }
        }
    }
}
