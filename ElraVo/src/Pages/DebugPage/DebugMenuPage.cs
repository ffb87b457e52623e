/*
 * Debug menu whose button handlers each push a test page onto the navigation stack. Camera,
 * notification and headset scanning pages open directly, with scanning started in active or sham
 * stimulation mode. Ticket and firmware update pages go through a gate that checks the current
 * user's email first and otherwise shows an error alert.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Pages.DebugPage
{
    public partial class DebugMenuPage : BasePage
    {
        public DebugMenuPage()
        {
            InitializeComponent();
        }

        private void CameraButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CameraDebugPage());
        }

        private void StimulateButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new HeadsetScanningPage(HeadsetStimulationModes.Active));
        }

        private void ShamButton_Clicked(object sender, EventArgs e)
        {
            // Opens the same scanning page as the stimulate button; only the stimulation mode
            // argument differs.
            Navigation.PushAsync(new HeadsetScanningPage(HeadsetStimulationModes.Sham));
        }

        private async void TicketButton_Clicked(object sender, EventArgs e)
        {
            await PushPageIfFlowEmail(new TicketDebugPage());
        }

        private void LocalNotificationButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new NotificationDebugPage());
        }

        private async void FirmwareUpdateButton_Clicked(object sender, EventArgs e)
        {
            await PushPageIfFlowEmail(new FirmwareUpdatePage());
        }

        /// <summary>
        /// Shared gate for the restricted pages; the page is built before the check runs.
        /// </summary>
        async Task PushPageIfFlowEmail(Page page)
        {
            // With no logged-in user or no email, the null-conditional chain yields null, so the
            // result is a nullable bool.
            var flowEmail = App.AppManager.UserManager.CurrentUser?.Email?.IsFlowEmailAddress();
            // Comparing with true treats null like false, so a logged-out user also gets the
            // alert.
            if (flowEmail == true)
                Navigation.PushAsync(page);
            else
                await Alert.Show(this, "Error", "You have to be logged in with an @examplecorp or @excorp email address to access this page", Lang.Alert_ok);
        }
    }
}
