/*
 * Lets the user enter a headset activation code and register it as license owner through the main
 * API client. Send is enabled only once the entry reaches the minimum length; sending uppercases
 * the code, shows a modal progress page for at least two seconds, then a done state for two more.
 * License errors are sorted by error code into inline frames that keep the page open, or alerts
 * followed by a return home that also removes the headset preparation subpages. Expanding the
 * find-my-code section scrolls the view along with it.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.SubPages.Headset;
using ElraVo.Views;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivateHeadsetSubPage : ActivateHeadsetBaseSubPage
    {
        /// <summary>
        /// Gates both the Send button and the keyboard Completed action.
        /// </summary>
        public const int ACTIVATION_CODE_MIN_LENGTH = 6;

        public ActivateHeadsetSubPage()
        {
            InitializeComponent();

            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            
            // Stays disabled until TextChanged sees enough characters.
            SendButton.IsEnabled = false;
            
            FindMyCodeView.Expanding += FindMyCodeView_Expanding;
        }

        public static async Task ShowIfNotAlreadyShown(SubPageContainer subPageContainer)
        {
            // Compares the exact type, so a subclass would not count as shown; a null current
            // subpage gives null, which never equals the type, so the page is presented.
            if (subPageContainer.CurrentSubPage?.GetType() == typeof(ActivateHeadsetSubPage))
                return;

            await subPageContainer.PresentSubPage(new ActivateHeadsetSubPage(), SubPageTransition.SlideHorizontal);
        }

        /// <summary>
        /// Only removes the preparation subpages beneath, without animation; this page itself is
        /// not dismissed here.
        /// </summary>
        public override bool OnBackButton(bool nativeButton)
        {
            ParentContainer?.DismissPageTypes(new Type[]
            {
                typeof(PrepareHeadsetChatActivitySubPage),
                typeof(PrepareHeadsetSimpleSubPage),
            }, SubPageTransition.None);
            return true;
        }

        public override bool ShowActivationCodeResentInfo
        {
            // Visibility is read from and written to the frame directly, with no separate field.
            get => ActivationCodeResentFrame.IsVisible;
            set => ActivationCodeResentFrame.IsVisible = value;
        }

        public override string ActivationCodeResentToEmail
        {
            get => EmailResentToLabel.Text;
            // The getter returns the formatted label text, not the raw email that was set.
            set => EmailResentToLabel.Text = string.Format(Localization.Lang.ActivateHeadsetPage_EmailResent, value);
        }

        private void ActivationCodeEntry_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Null text yields a null length, and the lifted comparison is false, so the button
            // stays disabled; 5 characters disable it, 6 enable it.
            SendButton.IsEnabled = ActivationCodeEntry.Text?.Length >= ACTIVATION_CODE_MIN_LENGTH;
        }

        private void ActivationCodeEntry_Completed(object sender, EventArgs e)
        {
            // Repeats the length check so the keyboard's Completed cannot bypass the disabled
            // button.
            if (ActivationCodeEntry.Text?.Length >= ACTIVATION_CODE_MIN_LENGTH)
            {
                SendButton_Clicked(sender, e);
            }
        }

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            var progressPage = new Pages.HeadsetConnectionPage();
            try
            {
                // Lowercase input is sent uppercased, e.g. "ab12cd" becomes "AB12CD".
                var activationCode = ActivationCodeEntry.Text.ToUpper();
                // The request is started before the modal is pushed, so it runs while the progress
                // page appears.
                var task = App.AppManager.MainApiClient.RegisterLicenseOwner(activationCode);
                
                progressPage.ShowProgressWithoutCancel(Localization.Lang.ConnectHeadset_VerifyingActivationCode);
                
                await Navigation.PushModalAsync(progressPage);
                // Min. time on the verification progress page:
                await Task.WhenAll(task, Task.Delay(2000));
                
                // Reached only on success; WhenAll rethrows a failed request only after the 2000
                // ms delay has also finished, so the progress page shows at least that long on
                // errors too.
                progressPage.ShowDone(Localization.Lang.ConnectHeadset_Done);
                // This subpage is removed while the done modal still covers it.
                ParentContainer?.DismissCurrentSubPage(SubPageTransition.None);

                // Min. time on done page before we dismiss it:
                await Task.Delay(2000);

                await progressPage.Dismiss();
                task = null;
            }
            catch (Api.LicenseException ex) when (ex.ErrorCode == "not-found" && ex.ErrorMeta != null)
            {
                // The pattern is false for null as well as zero, so a missing count is treated as
                // no attempts left.
                if (ex.ErrorMeta.NumAttemptsRemaining is > 0)
                {
                    // Show invalid code
                    InvalidLicenseFrame.IsVisible = true;
                    // The three info frames are kept mutually exclusive.
                    ActivationCodeAlreadyUsedFrame.IsVisible = false;
                    ActivationCodeResentFrame.IsVisible = false;
                }
                else
                {
                    // Show too many failed attempts:
                    await ShowTooManyAttemptsError(Localization.Lang.ActivateHeadsetError_TitleInvalidCode, ex.ErrorMeta.LocalAttemptsResetDatetime);
                    // Not awaited, so the finally block closes the progress page without waiting
                    // for the navigation.
                    _ = DismissBackToHome(SubPageTransition.None);
                }
            }
            catch (Api.LicenseException ex) when (ex.ErrorCode == "user-not-allowed" && ex.ErrorMeta != null)
            {
                // Uses the same hours-left message as exhausted invalid codes, with a different
                // title.
                await ShowTooManyAttemptsError(Localization.Lang.ActivateHeadsetError_TitleCantActivate, ex.ErrorMeta.LocalAttemptsResetDatetime);
                _ = DismissBackToHome(SubPageTransition.None);
            }
            catch (Api.LicenseException ex) when (ex.ErrorCode == "license-expired")
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(
                    Localization.Lang.ActivateHeadsetError_LicenseExpired,
                    Localization.Lang.ActivateHeadsetError_TitleCantActivate,
                    Localization.Lang.Alert_close);
                _ = DismissBackToHome(SubPageTransition.None);
            }
            catch (Api.LicenseException ex) when (ex.ErrorCode == "already-used")
            {
                // An already-used code keeps the page open so another code can be entered.
                ActivationCodeAlreadyUsedFrame.IsVisible = true;
                InvalidLicenseFrame.IsVisible = false;
                ActivationCodeResentFrame.IsVisible = false;
            }
            catch (Api.LicenseException ex)
            {
                // Catches every other license error code, plus not-found or user-not-allowed
                // errors that arrive without metadata.
                await Alert.ShowFromException(ex);
                _ = DismissBackToHome(SubPageTransition.None);
            }
            catch (ApiClientException ex)
            {
                // Non-license API failures close only this subpage, leaving the preparation pages
                // in place.
                await Alert.ShowFromException(ex);
                ParentContainer?.DismissCurrentSubPage(SubPageTransition.None);
            }
            finally
            {
                // Runs on every path after any catch block has awaited its alert, so the progress
                // modal is closed last.
                await progressPage.Dismiss();
            }
        }

        private async Task ShowTooManyAttemptsError(string title, DateTimeOffset localAttemptsResetDatetime)
        {
            var timeLeft = localAttemptsResetDatetime - DateTimeOffset.Now;
            // Rounded up, e.g. a reset 90 minutes away gives TotalHours 1.5 and shows 2; a reset
            // already passed gives zero or less.
            var hoursLeft = (int)Math.Ceiling(timeLeft.TotalHours);
            var message =
                string.Format(Localization.Lang.ActivateHeadsetError_TooManyAttempts, hoursLeft) +
                Environment.NewLine + Environment.NewLine +
                Localization.Lang.ActivateHeadsetError_ContactSupport;

            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(
                message,
                title,
                Localization.Lang.Alert_close);
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await DismissBackToHome();
        }

        /// <summary>
        /// Removes the preparation subpages without animation first, then this page with the given
        /// transition.
        /// </summary>
        private async Task DismissBackToHome(SubPageTransition transition = SubPageTransition.SlideHorizontal)
        {
            var container = ParentContainer;
            if (container == null)
                return;
            
            await container.DismissPageTypes(new Type[]
            {
                typeof(PrepareHeadsetChatActivitySubPage),
                typeof(PrepareHeadsetSimpleSubPage),
            }, SubPageTransition.None);
            await container.DismissCurrentSubPage(transition);
        }

        private async void ResendCodeButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;

            // Hands this page instance to the resend subpage.
            await ParentContainer.PresentSubPage(new ResendActivationCodeSubPage(this), SubPageTransition.SlideHorizontal);
        }

        private void FindMyCodeView_Expanding(Xamarin.Forms.Element obj, double targetHeight, uint animationTime)
        {
            // The start offsets are captured once so every animation tick is relative to the same
            // origin.
            var scrollStartX = ScrollView.ScrollX;
            var scrollStartY = ScrollView.ScrollY;
            
            // Scrolls down by the full expansion height, e.g. from Y 100 with targetHeight 250 to
            // Y 350; each tick jumps without animation and the ScrollToAsync task is not awaited.
            new Xamarin.Forms.Animation(
                    (scrollY) =>
                    {
                        ScrollView.ScrollToAsync(scrollStartX, scrollY, false);
                    },
                    scrollStartY,
                    scrollStartY + targetHeight)
                .Commit(
                    this,
                    "CollapsibleItemAnimation",
                    
                    // 60 fps:
                    16,
                    
                    // We make the animation twice as slow because of the two scroll animations going on at once (expand and scroll):
                    animationTime * 2,
                    Xamarin.Forms.Easing.SinOut);
        }
    }
}
