/*
 * Lets a signed-in user delete their account after confirming it with their password. The
 * constructor sets up the page and keeps the delete button disabled until the password entry holds
 * non-whitespace text. On click, deletion is refused while the headset is stimulating. Otherwise
 * the password goes to the user manager, and the returned result leads either to one error alert
 * or to a success alert followed by logout. Exceptions from logout go to error tracking and are
 * not rethrown.
 */
using System;
using Acr.UserDialogs;
using ElraVo.Localization;
using ElraVo.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountSubPage : BaseSubPage
    {
        public DeleteAccountSubPage()
        {
            InitializeComponent();

            Title = Lang.DeleteAccountPage_Title;
            AllowNativeBackButton = true;
            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;
            // With no current user, the null-conditional passes null as the format argument, which
            // string.Format renders as empty text instead of throwing.
            EmailInfo.Text = string.Format(Lang.ProfileSubPage_EmailInfo, App.AppManager.UserManager.CurrentUser?.Email);

            // The button starts disabled because the entry begins empty and no TextChanged event
            // has fired yet.
            DeleteButton.IsEnabled = false;
        }

        void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only input such as "   " keeps the button off, so the click handler is
            // only reachable from the button once some visible text is entered.
            DeleteButton.IsEnabled = !string.IsNullOrWhiteSpace(PasswordEntry.Text);
        }

        async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            // This check runs before any request is sent. The alert is not awaited, so the handler
            // exits at once and the password is left unused.
            if (App.AppManager.Headset.IsStimulating)
            {
                UserDialogs.Instance.Alert(Lang.BackgroundStimulationNotification_Title,
                    Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);
                return;
            }

            // The spinner covers only the awaited request and is hidden again before the result is
            // examined, whatever that result is.
            DeleteButton.IsActivityIndicatorVisible = true;

            var result = await App.AppManager.UserManager.DeleteUser(PasswordEntry.Text);

            DeleteButton.IsActivityIndicatorVisible = false;

            // Every non-success value ends here and the page stays open, so the user can correct
            // the password or retry.
            if (result != DeleteUserResult.Success)
            {
                ShowErrorMessage(result);
                return;
            }

            // This alert is awaited, so logout runs only after the user dismisses the success
            // message.
            await UserDialogs.Instance.AlertAsync(Lang.DeleteAccountPage_SuccessMessage,
                Lang.DeleteAccountPage_SuccessTitle, Lang.DeleteAccountPage_OkButton);

            Logout();
        }

        void ShowErrorMessage(DeleteUserResult result)
        {
            // Each handled result maps to its own localized message. The blocked-deletion cases
            // share the generic title but give a message naming what blocks deletion.
            switch (result)
            {
                case DeleteUserResult.NetworkError:
                    UserDialogs.Instance.Alert(Lang.NetworkErrorAlert_text, Lang.NetworkErrorAlert_title,
                        Lang.DeleteAccountPage_OkButton);

                    break;
                case DeleteUserResult.MaintenanceMode:
                    UserDialogs.Instance.Alert(Lang.MaintenanceModeAlert_text, Lang.MaintenanceModeAlert_title,
                        Lang.DeleteAccountPage_OkButton);

                    break;
                case DeleteUserResult.TooManyRequestsError:
                    UserDialogs.Instance.Alert(Lang.TooManyRequestsAlert_text, Lang.TooManyRequestsAlert_text,
                        Lang.DeleteAccountPage_OkButton);

                    break;
                case DeleteUserResult.PasswordMismatch:
                    UserDialogs.Instance.Alert(Lang.DeleteAccountPage_PasswordMismatchMessage,
                        Lang.DeleteAccountPage_PasswordMismatchTitle, Lang.DeleteAccountPage_OkButton);

                    break;
                case DeleteUserResult.DeletionBlockedClinician:
                    UserDialogs.Instance.Alert(Lang.DeleteAccountPage_ClinicianErrorMessage,
                        Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);

                    break;
                case DeleteUserResult.DeletionBlockedReturnRequest:
                    UserDialogs.Instance.Alert(Lang.DeleteAccountPage_ReturnRequestErrorMessage,
                        Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);

                    break;
                case DeleteUserResult.DeletionBlockedSubscription:
                    UserDialogs.Instance.Alert(Lang.DeleteAccountPage_ActiveSubscriptionErrorMessage,
                        Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);

                    break;
                case DeleteUserResult.DeletionBlockedOrder:
                    UserDialogs.Instance.Alert(Lang.DeleteAccountPage_OngoingOrderErrorMessage,
                        Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);

                    break;

                // Any result value without its own case gets the generic message.
                default:
                    UserDialogs.Instance.Alert(Lang.DeleteAccountPage_GenericErrorMessage,
                        Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);

                    break;
            }
        }

        void Logout()
        {
            try
            {
                App.AppManager.UserManager.LogoutUser();
            }
            catch (Exception ex)
            {
                // The exception is tracked with the flag set to true, so a failing logout does not
                // escape the async void click handler.
                App.AppManager.TrackingManager.TrackError(ex, true);
            }
        }
    }
}
