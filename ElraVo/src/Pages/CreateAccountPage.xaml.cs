/*
 * Drives the account sign-up screen. The typed e-mail and password are checked locally, sent to
 * the user manager for registration, and on success used again to log in so the sign-up can be
 * tracked. After login the user is routed by state: to e-mail confirmation if it is unconfirmed,
 * otherwise to the privacy agreement or the main page, depending on whether the agreement has been
 * approved. Each listed server result is mapped to a localized alert. The button's spinner is
 * shown while registering and hidden after each outcome, and both fields are cleared whenever the
 * page appears.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Localization;
using ElraVo.Managers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
 
namespace ElraVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountPage : BasePage
    {
        /// <summary>
        /// Shared by the click handler and the text-changed handler, so both apply the same rule: a
        /// 7-character password is rejected and an 8-character one passes.
        /// </summary>
        public const int PASSWORD_MIN_LENGTH = 8;

        public CreateAccountPage()
        {
            InitializeComponent();
            // Lets the button display a spinner, which RegisterUser turns on and the later steps
            // turn off.
            SignUpButton.HasActivityIndicator = true;
            // Keeps the layout inside the iOS safe area so the status bar or screen cut-outs do
            // not cover it.
            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Cleared on every appearance, so coming back to this page, for example by navigating
            // back from ConfirmEmailPage, starts with empty fields.
            EmailEntry.Text = string.Empty;
            PasswordEntry.Text = string.Empty;
            EmailEntry.Focus();
        }
        private string Email => EmailEntry.Text.TrimEnd(' ');
        private string Password => PasswordEntry.Text;
        
        /// <summary>
        /// Also reached from PasswordEntry_Completed, which does not depend on the button being
        /// enabled, so the length rule is checked here again.
        /// </summary>
        private async void SignUpButton_Clicked(object sender, EventArgs e)
        {
            // Password length is checked before the e-mail, so a short password shows its alert
            // even when the address is also wrong.
            if (PasswordEntry.Text.Length >= PASSWORD_MIN_LENGTH)
            {
                // Validation is delegated to LoginPage. An address that fails it gets the
                // missing-e-mail alert if it is blank or whitespace, and the invalid-address alert
                // otherwise.
                if (LoginPage.IsEmailValid(Email))
                {
                    if (PasswordEntry.Text != null)
                    {
                        await RegisterUser();
                    }
                }
                else if (string.IsNullOrWhiteSpace(Email))
                {
                    await DisplayAlert(
                        Lang.LoginScreen_Missing_e_mail,
                        Lang.LoginScreen_Missing_email_message,
                        Lang.Alert_close);
                }
                else
                {
                    await DisplayAlert(
                        Lang.SignUp_Clicked_Wrong_e_mail_address,
                        Lang.SignUp_E_mail_address_is_not_valid,
                        Lang.Alert_close);
                }

                // Makes sure the spinner is off once validation or registration has finished.
                SignUpButton.IsActivityIndicatorVisible = false;
            }
            else
            {
                await DisplayAlert(
                    Lang.SignUp_Wrong_password,
                    Lang.SignUpScreen_Password_too_short,
                    Lang.Alert_close);
            }
        }
        
        /// <summary>
        /// Called only after local checks pass. The server may still reject the password, so its
        /// too-short and too-common results each get their own alert.
        /// </summary>
        private async Task RegisterUser()
        {
            // Shows that system is trying to create an account.
            SignUpButton.IsActivityIndicatorVisible = true;
            RegisterUserResult result =
                await App.AppManager.UserManager.RegisterUser(Email, Password);

            switch (result)
            {
                case RegisterUserResult.Success:
                    // Login to backend, so that we can also track Sign Up event.
                    await LoginUser();
                    break;

                case RegisterUserResult.AlreadyRegistered:
                    await DisplayAlert(
                        Lang.SignUpScreen_Failed_to_sign_up,
                        Lang.SignUpScreen_Email_is_used,
                        Lang.Alert_close);
                    break;
                
                case RegisterUserResult.TooShortPassword:
                    await DisplayAlert(
                        Lang.SignUp_Wrong_password,
                        Lang.SignUpScreen_Password_too_short,
                        Lang.Alert_close);
                    break;
                
                case RegisterUserResult.TooCommonPassword:
                    await DisplayAlert(
                        Lang.SignUp_Wrong_password,
                        Lang.SignUpScreen_Password_too_common,
                        Lang.Alert_close);
                    break;

                case RegisterUserResult.Failure:
                    await DisplayAlert(
                        Lang.SignUpScreen_Failed_to_sign_up,
                        Lang.SignUpScreen_check_email_and_password_message,
                        Lang.Alert_close);
                    break;

                case RegisterUserResult.NetworkError:
                    await DisplayAlert(
                        Lang.NetworkErrorAlert_title,
                        Lang.NetworkErrorAlert_text,
                        Lang.Alert_close);
                    break;

                case RegisterUserResult.Blacklisted:
                    await DisplayAlert(
                        Lang.SignUpScreen_Failed_to_sign_up,
                        Lang.SignUpScreen_email_blacklisted_message,
                        Lang.Alert_close);
                    break;

                case RegisterUserResult.MaintenanceMode:
                    await DisplayAlert(
                        Lang.MaintenanceModeAlert_title,
                        Lang.MaintenanceModeAlert_text,
                        Lang.Alert_close);
                    break;
                case RegisterUserResult.TooManyRequestsError:
                    await DisplayAlert(
                        Lang.TooManyRequestsAlert_title,
                        Lang.TooManyRequestsAlert_text,
                        Lang.Alert_close);
                    break;
                // A result not listed above is reported to tracking as an error before a generic
                // alert is shown, whereas Failure only shows an alert.
                default:
                    App.AppManager.TrackingManager.TrackError(new Exception("Sign up failed"), true);
                    await DisplayAlert(
                        Lang.SignUpScreen_Failed_to_sign_up,
                        Lang.SignUpScreen_Failed_to_sign_up,
                        Lang.Alert_close);
                    break;
            }

            // Runs after every case, including after LoginUser and any navigation it started.
            SignUpButton.IsActivityIndicatorVisible = false;
        }

        /// <summary>
        /// Reuses the same Email and Password that registration just accepted.
        /// </summary>
        private async Task LoginUser()
        {
            // Login to backend and track Sign Up.
            LoginUserResult result = await App.AppManager.UserManager.LoginUser(Email, Password);

            switch (result)
            {
                case LoginUserResult.Success:
                    // CurrentUser is read with null-conditional access, so if it is null the
                    // signup is tracked with a null id and e-mail instead of throwing.
                    App.AppManager.TrackingManager.TrackUserSignup(App.AppManager.UserManager.CurrentUser?.Id,
                        App.AppManager.UserManager.CurrentUser?.Email);
                    await CheckIfUserHasConfirmedEmail();
                    break;

                case LoginUserResult.Failure:
                    await DisplayAlert(
                        Lang.Login_Failed_to_login,
                        Lang.LoginScreen_Failed_to_login_message,
                        Lang.Alert_close);
                    break;

                case LoginUserResult.NetworkError:
                    await DisplayAlert(
                        Lang.NetworkErrorAlert_title,
                        Lang.NetworkErrorAlert_text,
                        Lang.Alert_close);
                    break;

                case LoginUserResult.MaintenanceMode:
                    await DisplayAlert(
                        Lang.MaintenanceModeAlert_title,
                        Lang.MaintenanceModeAlert_text,
                        Lang.Alert_close);
                    break;

                case LoginUserResult.TooManyRequestsError:
                    await DisplayAlert(
                        Lang.TooManyRequestsAlert_title,
                        Lang.TooManyRequestsAlert_text,
                        Lang.Alert_close);
                    break;

                // Any unlisted result falls back to the same alert as Failure.
                default:
                    await DisplayAlert(
                        Lang.Login_Failed_to_login,
                        Lang.LoginScreen_Failed_to_login_message,
                        Lang.Alert_close);
                    break;
            }

            SignUpButton.IsActivityIndicatorVisible = false;
        }

        /// <summary>
        /// Confirmation takes priority: an unconfirmed user goes to ConfirmEmailPage before the
        /// agreement is checked at all.
        /// </summary>
        private async Task CheckIfUserHasConfirmedEmail()
        {
            if (App.AppManager.UserManager.IsEmailAddressConfirmed)
            {
                await CheckIfUserHasApprovedPrivacyAgreement();
            }
            else
            {
                // Pushed onto this page's navigation stack, so the sign-up page stays beneath it,
                // while the other destinations go through App.PageController.
                await Navigation.PushAsync(new ConfirmEmailPage());
            }
        }

        private async Task CheckIfUserHasApprovedPrivacyAgreement()
        {
            if (App.AppManager.UserManager.HasApprovedAgreement(AgreementType.Privacy))
            {
                await App.PageController.ShowPage(new MainPage());
            }
            else
            {
                await App.PageController.ShowPage(new PrivacyAgreementPage());
            }
        }

        /// <summary>
        /// Pressing return on the e-mail field moves on to the password field.
        /// </summary>
        private void EmailEntry_Completed(object sender, EventArgs e)
        {
            PasswordEntry.Focus();
        }
        
        private void PasswordEntry_Completed(object sender, EventArgs e)
        {
            // Pressing return on the password field submits the form as if the button had been
            // tapped.
            SignUpButton_Clicked(sender, e);
        }

        private void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the button disabled until the password reaches PASSWORD_MIN_LENGTH. It is
            // enabled at 8 characters and disabled again if one is deleted.
            SignUpButton.IsEnabled = PasswordEntry.Text.Length >= PASSWORD_MIN_LENGTH;
        }
    }
}
