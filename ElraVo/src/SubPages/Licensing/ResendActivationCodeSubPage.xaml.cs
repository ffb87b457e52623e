/*
 * A form sub-page that asks for an email address twice and requests a resent activation code for
 * it. Send stays disabled until both entries hold text, and the second entry's Return key submits
 * too. When the trimmed addresses match, the page calls the main API client, closes the activation
 * pages and re-presents the source page with its resent-info flags set. An API failure shows an
 * alert and dismisses the current sub-page instead.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResendActivationCodeSubPage : BaseSubPage
    {
        /// <summary>
        /// Page shown again after a successful send; its resent-info properties are set just before
        /// it is presented.
        /// </summary>
        private readonly ActivateHeadsetBaseSubPage sourcePage;

        public ResendActivationCodeSubPage(ActivateHeadsetBaseSubPage sourcePage)
        {
            InitializeComponent();

            this.sourcePage = sourcePage;

            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;

            // Stays off until EmailEntry_TextChanged sees text in both entries.
            SendButton.IsEnabled = false;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            Email1Entry.Focus();
        }

        private void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null Text makes the lifted comparison false, so null or empty keeps Send off;
            // whitespace-only text still enables it.
            SendButton.IsEnabled = Email1Entry.Text?.Length > 0 && Email2Entry.Text?.Length > 0;
        }

        private void Email1Entry_Completed(object sender, EventArgs e)
        {
            Email2Entry.Focus();
        }

        private void Email2Entry_Completed(object sender, EventArgs e)
        {
            // Calls the handler directly, so the match check and request run without going through
            // the button.
            SendButton_Clicked(sender, e);
        }

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var email1 = Email1Entry.Text?.Trim() ?? "";
                var email2 = Email2Entry.Text?.Trim() ?? "";
                if (email1 != email2)
                {
                    // Returns before any API call; nothing here hides the frame again.
                    EmailsDontMatchFrame.IsVisible = true;
                    return;
                }

                SendButton.IsActivityIndicatorVisible = true;

                await App.AppManager.MainApiClient.ResendActivationCode(email1);

                await ShowActivateHeadsetPageWithEmailSentInfo(email1);
            }
            catch (ApiClientException ex)
            {
                SendButton.IsActivityIndicatorVisible = true;
                await Alert.ShowFromException(ex);
                ParentContainer?.DismissCurrentSubPage(SubPageTransition.None);
            }
        }

        private async Task ShowActivateHeadsetPageWithEmailSentInfo(string email)
        {
            var parentContainer = ParentContainer;
            if (parentContainer == null)
                return;

            // Activation pages are removed without a transition before the source page slides in.
            await parentContainer.DismissPageTypes(new[] { typeof(ActivateHeadsetSubPage), typeof(InactiveHeadsetAccountSubPage)}, SubPageTransition.None);

            sourcePage.ShowActivationCodeResentInfo = true;
            sourcePage.ActivationCodeResentToEmail = email;
            await parentContainer.PresentSubPage(sourcePage, SubPageTransition.SlideHorizontal);

            // This page is removed only after the source page has been presented.
            parentContainer.RemoveSubPage(this);
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;

            await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
    }
}
