/*
 * Drives a modal status page that shows a message with a spinner or checkmark, revealing a cancel
 * button only after a delay. The show methods share the shallShowCancelButton flag so a later call
 * can suppress a pending reveal; cancelling pops the modal, then raises Dismissed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetConnectionPage : BasePage
    {
        const int cancelButtonDelay = 3000;

        bool shallShowCancelButton = false;

        public event Action Dismissed;

        public HeadsetConnectionPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the back button, so the page closes only through Dismiss or
            // the cancel button.
            return true;
        }

        public void ShowProgressWithCancel(string text)
        {
            StatusLabel.Text = text;
            Spinner.IsVisible = true;
            ShowCancelButtonAfterDelay();
        }

        public void ShowProgressWithoutCancel(string text)
        {
            StatusLabel.Text = text;
            Spinner.IsVisible = true;
            HideCancelButton();
        }

        public void ShowDone(string text)
        {
            StatusLabel.Text = text;
            Checkmark.IsVisible = true;
            Spinner.IsVisible = false;
            HideCancelButton();
        }

        async Task ShowCancelButtonAfterDelay()
        {
            shallShowCancelButton = true;
            await Task.Delay(cancelButtonDelay);
            // The flag is rechecked after the wait, so if ShowProgressWithoutCancel or ShowDone
            // ran meanwhile the button stays hidden.
            CancelButton.IsVisible = shallShowCancelButton;
        }

        void HideCancelButton()
        {
            shallShowCancelButton = false;
            CancelButton.IsVisible = false;
        }

        public async Task Dismiss()
        {
            await Navigation.PopModalAsync();
        }

        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
            // Dismissed is raised only on user cancel, not from Dismiss.
            Dismissed?.Invoke();
        }
    }
}
