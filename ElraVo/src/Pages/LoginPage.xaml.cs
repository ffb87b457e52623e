/*
 * Runs the sign-in screen: it checks the email and password locally, calls the user manager to log
 * in, and turns each login result into an alert or the next page. After a successful login, an
 * unconfirmed email pushes the confirmation page onto the navigation stack. Otherwise, privacy
 * agreement approval decides whether the page controller shows the main page or the agreement
 * page. The forgot-password handler asks the API to reset the entered address and reports API
 * errors. Pressing return moves from the email field to the password field, and from the password
 * field starts login.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Localization;
using ElraVo.Managers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ElraVo.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : BasePage
	{
		/// <summary>
		/// Only trailing spaces are trimmed. OnAppearing sets Text to an empty string, so it is not
		/// null when read.
		/// </summary>
		private string Email =>EmailEntry.Text.TrimEnd(' ');

		private string Password => PasswordEntry.Text;

		public LoginPage()
		{
			InitializeComponent();
			LoginButton.HasActivityIndicator = true;
			On<iOS>().SetUseSafeArea(true);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Both fields are cleared each time the page appears, including when returning from a
			// pushed page.
			EmailEntry.Text = string.Empty;
			PasswordEntry.Text = string.Empty;
			EmailEntry.Focus();
		}
        
		private async void LoginButton_Clicked(object sender, EventArgs e)
		{
			// A local validation failure shows the same alert as a rejected login, so the user
			// cannot tell which check failed.
			if (IsEmailValid(Email) && !string.IsNullOrWhiteSpace(Password))
			{
				LoginButton.IsActivityIndicatorVisible = true;
				var result = await App.AppManager.UserManager.LoginUser(Email, Password);
				switch (result)
				{
					case LoginUserResult.Failure:
						await Alert.Show(this, Lang.LoginPage_Failed_to_login, Lang.LoginPage_Check_username_and_password, Lang.Alert_close);
						break;
					case LoginUserResult.NetworkError:
						await Alert.NetworkError();
						break;
					case LoginUserResult.MaintenanceMode:
						await Alert.MaintenanceModeError();
						break;
					case LoginUserResult.TooManyRequestsError:
						await Alert.TooManyRequestsError();
						break;
					case LoginUserResult.Success:
						await CheckIfUserHasConfirmedEmail();
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
				// Runs only after the awaited alert or navigation for the result has finished.
				LoginButton.IsActivityIndicatorVisible = false;
			}
			else
			{
				await Alert.Show(this, Lang.LoginPage_Failed_to_login, Lang.LoginPage_Check_username_and_password, Lang.Alert_close);
			}
		}

		private async Task CheckIfUserHasConfirmedEmail()
		{
			if (App.AppManager.UserManager.IsEmailAddressConfirmed)
				await CheckIfUserHasApprovedPrivacyAgreement();
			else 
				await Navigation.PushAsync(new ConfirmEmailPage());
		}

		private async Task CheckIfUserHasApprovedPrivacyAgreement()
		{
			if (App.AppManager.UserManager.HasApprovedAgreement(AgreementType.Privacy))
				await App.PageController.ShowPage(new MainPage());
			else
				await App.PageController.ShowPage(new PrivacyAgreementPage());
		}

		private async void OnForgotPasswordClicked(object sender, EventArgs e)
		{
			// The label stays disabled until the awaited request and alert finish, so repeated
			// taps cannot queue extra resets.
			ForgotPasswordLabel.IsEnabled = false;

			if (IsEmailValid(Email))
            {
				try
				{
					await App.AppManager.MainApiClient.ResetPassword(Email);
					await DisplayAlert(Lang.LoginScreen_Reset_password, string.Format(Lang.LoginScreen_Password_reset_sent, Email), Lang.Alert_close);
				}
				catch (ApiClientException ex)
				{
					Console.WriteLine(ex);
					App.AppManager.TrackingManager.TrackError(ex, true);
					await Alert.ShowFromException(ex);
				}
            }
			else if (string.IsNullOrWhiteSpace(Email))
            {
				await DisplayAlert(Lang.LoginScreen_Missing_e_mail, Lang.LoginScreen_Missing_email_message, Lang.Alert_close);
			}
			else
            {
				await DisplayAlert(Lang.Login_Wrong_e_mail_address, Lang.Login_E_mail_address_is_not_valid, Lang.Alert_close);
            }
            
			ForgotPasswordLabel.IsEnabled = true;
		}

		void EmailEntry_Completed(object sender, EventArgs e)
		{
			PasswordEntry.Focus();
		}

		void PasswordEntry_Completed(object sender, EventArgs e)
		{
			// Reuses the button handler, so return on the password field runs the same validation
			// and login.
			LoginButton_Clicked(sender, e);
		}

		public static bool IsEmailValid(string email)
		{
			if (string.IsNullOrWhiteSpace(email))
				return false;

			try
			{
				var m = new MailAddress(email);
				return m.Address == email;
			}
			catch (FormatException)
			{
				return false;
			}
		}
	}
}
