using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ElraVo.Pages;
using ElraVo.Views;
using Xamarin.Forms;

using ElraVo.Api;
using ElraVo.Localization;

namespace ElraVo.SubPages.Licensing
{
    public partial class InactiveHeadsetAccountSubPage : ActivateHeadsetBaseSubPage
    {
        
        /// <summary>
        /// Whatever the outcome, the finally block dismisses the progress window and completes
        /// activationCompletion, so anything awaiting it is released after both success and
        /// failure.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Created before the try so the finally block can always dismiss it, even if the
            // failure happens before it is pushed.
            var connectionWindow = new HeadsetConnectionPage();

            // The outer finally runs only after the inner catch handlers, including their awaited
            // alerts, have finished.
            try
            {
                try
                {
                    // A fresh completion source is made per click; TrySetResult in finally
                    // completes it once.
                    activationCompletion = new TaskCompletionSource<bool>();

                    var code = ActivationCodeEntry.Text.ToUpper();

                    // call api
                    var apiClient = App.AppManager.MainApiClient.RegisterLicenseOwner(code);

                    // show progress and push modal on top with confirmation button
                    connectionWindow.ShowProgressWithoutCancel(Localization.Lang.ConnectHeadset_VerifyingActivationCode);
                    await Navigation.PushModalAsync(connectionWindow);

                    // fake delay            
                    var delayTask = Task.Delay(2*1000);
                    // Keeps the progress visible for at least 2 seconds; an exception from the API
                    // call is rethrown here.
                    await Task.WhenAll(apiClient, delayTask);

                    // get headset
                    ReloadLicense();

                    // we are done
                    connectionWindow.ShowDone(Lang.ConnectHeadset_Done);

                    // leave a moment for user to bask in the sunshine
                    await Task.Delay(2*1000);

                    // dismiss connection window
                    await connectionWindow.Dismiss();

                    // mark apiClient task as done
                    apiClient = null;
                }
                catch(LicenseException le)
                {
                    if (le.ErrorCode == "not-found" && le.ErrorMeta != null) {
                        // Attempts remaining of 1 or more keep the user on the page; 0 or below
                        // sends them home.
                        if (le.ErrorMeta.NumAttemptsRemaining > 0) {
                            // Only one of the three message frames is shown at a time.
                            InvalidLicenseFrame.IsVisible = true;
                            ActivationCodeAlreadyUsedFrame.IsVisible = false;
                            ActivationCodeResentFrame.IsVisible = false;
                        } else {
                            // too many attempts
                            await ShowTooManyAttemptsError(Lang.ActivateHeadsetError_TitleInvalidCode, le.ErrorMeta.LocalAttemptsResetDatetime);
                            // go back to home -> activate headset button will display error
                            DismissBackToHome();
                        }
                    } else  if (le.ErrorCode == "user-not-allowed" && le.ErrorMeta != null) {
                            // too many failed attempts
                            await ShowTooManyAttemptsError(Lang.ActivateHeadsetError_TitleCantActivate, le.ErrorMeta.LocalAttemptsResetDatetime);
                            // go back to home -> activate headset button will display error
                            DismissBackToHome();
                    } else if (le.ErrorCode == "license-expired") {
                        // Unlike the attempt errors, this branch does not use ErrorMeta, so it
                        // still works when ErrorMeta is null.
                        await UserDialogs.Instance.AlertAsync(Lang.ActivateHeadsetError_LicenseExpired, Lang.ActivateHeadsetError_TitleCantActivate, Lang.Alert_close);
                        // go back to home -> activate headset button will display error
                        DismissBackToHome();
                    } else if (le.ErrorCode == "already-used") {
                        // The code was valid but consumed, so the user stays on the page.
                        ActivationCodeAlreadyUsedFrame.IsVisible = true;
                        InvalidLicenseFrame.IsVisible = false;
                        ActivationCodeResentFrame.IsVisible = false;
                    } else {
                        // other error
                        await Alert.ShowFromException(le);
                        // go back
                        DismissBackToHome();
                    }
                }
                catch(ApiClientException ae)
                {
                    // General API failures close only this sub page instead of returning home.
                    await Alert.ShowFromException(ae);
                    // go back
                    (ParentContainer)?.DismissCurrentSubPage();
                }
            }
            finally
            {
                // dismiss connection window
                await connectionWindow.Dismiss();
                // mark activation as completed
                activationCompletion.TrySetResult(true);
            }
        }
    }
}
