/*
 * Shows a waiting page to a signed-in user whose email address is not yet confirmed, and checks
 * for confirmation by refreshing the user data. One check runs as soon as the page appears, then a
 * System.Timers timer repeats it every three seconds until the page disappears. Once the address
 * is confirmed, the timer is stopped and the privacy agreement page is shown on the main thread.
 * The back button is suppressed, so the user can only resend the email or log out.
 */
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using PageConfirmEmail = ElraVo.Localization.Lang;

namespace ElraVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmEmailPage : BasePage
    {
        private Timer timer;
        /// <summary>
        /// Stops CheckIsEmailConfirmed from starting a second refresh when a timer tick arrives
        /// while one is still being awaited; it is cleared after the await.
        /// </summary>
        private bool wasRequestSent;

        public ConfirmEmailPage()
        {
            InitializeComponent();

            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            // A null CurrentUser passes a null email, which string.Format renders as empty text.
            DescriptionLabel.Text = string.Format(PageConfirmEmail.Confirmation_Email_Page_description, App.AppManager.UserManager.CurrentUser?.Email);

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Checks once right away instead of waiting for the first three-second tick; the
            // handler ignores its null arguments.
            CheckIsEmailConfirmed(null, null);
            SetTimer();
        }

        protected override void OnDisappearing()
        {
            StopTimer();

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press.
            return true;
        }

        #endregion

        #region Methods

        private void SetTimer()
        {
            // Create a timer with a 3 seconds interval.
            timer = new Timer(3000);

            // Hook up the Elapsed event for the timer. 
            timer.Elapsed += CheckIsEmailConfirmed;
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        private void StopTimer()
        {
            // Only an enabled timer is disabled and disposed, so the later call from
            // OnDisappearing does nothing after the confirmation path has already stopped it.
            if (timer?.Enabled == true)
            {
                timer.Enabled = false;
                timer.Dispose();
            }
        }

        #endregion

        #region Events

        private async void ResendEmail_Clicked(object sender, EventArgs e)
        {
            try
            {
                await App.AppManager.UserManager.ResendEmailConfirmation();

                await DisplayAlert(PageConfirmEmail.ConfirmEmailPage_Resend_success_title, PageConfirmEmail.ConfirmEmailPage_Resend_Success, PageConfirmEmail.Alert_close);
            }
            catch (Exception error)
            {
                await Alert.ShowFromException(error);
            }
        }

        private void LogoutButton_Clicked(object sender, EventArgs e)
        {
            App.AppManager.UserManager.LogoutUser();
        }

        private async void CheckIsEmailConfirmed(object source, ElapsedEventArgs e)
        {
            if (!wasRequestSent)
            {
                wasRequestSent = true;

                await App.AppManager.UserManager.UpdateUserData();

                wasRequestSent = false;

                if (App.AppManager.UserManager.IsEmailAddressConfirmed)
                {
                    StopTimer();
                    // Elapsed is raised on a thread-pool thread, so navigation is sent to the UI
                    // thread.
                    Device.BeginInvokeOnMainThread(async () => await App.PageController.ShowPage(new PrivacyAgreementPage()));
                }
            }
        }

        #endregion
    }
}
