using System;
using System.ComponentModel;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Utils;
using ElraVo.Views;
using FFImageLoading.Forms;
using Acr.UserDialogs;
using ElraVo.SubPages.Headset;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InactiveHeadsetAccountSubPage : ActivateHeadsetBaseSubPage
    {
        private TaskCompletionSource<bool> activationCompletion = new TaskCompletionSource<bool>();

        public override bool ShowActivationCodeResentInfo
        {
            get
            {
                return ActivationCodeResentFrame.IsVisible;
            }
            set
            {
                ActivationCodeResentFrame.IsVisible = value;
            }
        }

        public override string ActivationCodeResentToEmail
        {
            get
            {
                return EmailResentToLabel.Text;
            }
            set
            {
                EmailResentToLabel.Text = string.Format(Lang.ActivateHeadsetPage_EmailResent, value);
            }
        }

        public InactiveHeadsetAccountSubPage()
        {
            InitializeComponent();

            Title = Lang.Settings_HeadsetAccountHeader;
            ShowToolbarBackButton = true;
            SendButton.IsEnabled = false;

            FindMyCodeView.Expanding += FindMyCodeView_Expanding;

            activationCompletion.TrySetResult(true);
        }

        public override void OnAppearing()
        {
            // Reloaded on every appearance, so a license activated elsewhere moves the user on to
            // the account screen.
            ReloadLicense();
        }

        private void ReloadLicense()
        {
            App.AppManager.UserManager.MainLicenseResponseCacher.LoadResponse(null, LicenseLoaded, LicenseLoadError);
        }

        private async void LicenseLoaded(MainLicenseResponseModel responseModel, bool? isUpdated)
        {
            // A response without a license key means the headset is still inactive, so the page
            // stays for code entry.
            if (responseModel.License?.Key == null)
                return;
            if (ParentContainer == null)
                return;
            // The account screen is presented before this page is removed, so the container is
            // never left without a current sub page.
            await ParentContainer.PresentSubPage(new HeadsetAccountSubPage(), SubPageTransition.None);
            ParentContainer.RemoveSubPage(this);
        }

        private async void LicenseLoadError(ApiClientException exception)
        {
            // The completion source is already set in the constructor, so this await only defers
            // the rest of the handler to a continuation; it never waits for user input.
            await activationCompletion.Task;
            await Alert.ShowFromException(exception);
            await DismissBackToHome();
        }

        private void ActivationCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Six characters is the minimum code length; Completed checks the same bound, so keep
            // both in step.
            SendButton.IsEnabled = ActivationCodeEntry.Text.Length >= 6;
        }

        private void ActivationCodeEntry_Completed(object sender, EventArgs e)
        {
            if (ActivationCodeEntry.Text.Length >= 6)
                SendButton_Clicked(sender, e);
        }

        private async Task ShowTooManyAttemptsError(string title, DateTimeOffset localAttemptsResetDatetime)
        {
            TimeSpan timeLeft = localAttemptsResetDatetime - DateTimeOffset.Now;
            // Rounds up so any partial hour counts; 90 minutes left gives 2, and a reset time
            // already past gives 0 or less.
            int hoursLeft = (int)Math.Ceiling(timeLeft.TotalHours);
            string message = string.Format(Lang.ActivateHeadsetError_TooManyAttempts, hoursLeft) + Environment.NewLine + Environment.NewLine + Lang.ActivateHeadsetError_ContactSupport;
            await UserDialogs.Instance.AlertAsync(message, title, Lang.Alert_close);
        }

        private async Task DismissBackToHome(SubPageTransition transition = SubPageTransition.SlideHorizontal)
        {
            // Captured once so both dismiss steps use the same container even if this page is
            // detached between them.
            SubPageContainer parentContainer = ParentContainer;
            if (parentContainer == null)
                return;

            // Preparation pages under this one are dismissed without animation first, so the
            // single visible transition goes from this page straight back to home.
            await parentContainer.DismissPageTypes(new Type[]
            {
                typeof(PrepareHeadsetChatActivitySubPage),
                typeof(PrepareHeadsetSimpleSubPage)
            }, SubPageTransition.None);

            await parentContainer.DismissCurrentSubPage(transition);
        }

        private async void ResendCodeButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;
            await ParentContainer.PresentSubPage(new ResendActivationCodeSubPage(this), SubPageTransition.SlideHorizontal);
        }

        private void FindMyCodeView_Expanding(Element obj, double targetHeight, uint animationTime)
        {
            double scrollStartX = ScrollView.ScrollX;
            double scrollStartY = ScrollView.ScrollY;
            // Scrolls down by the height the section is growing to, keeping the expanded content
            // in view.
            Animation animation = new Animation(scrollY =>
            {
                ScrollView.ScrollToAsync(scrollStartX, scrollY, false);
            }, scrollStartY, scrollStartY + targetHeight);
            // Runs for twice the expand animation time, so the scroll keeps moving after the
            // content has finished growing.
            animation.Commit(this, "CollapsibleItemAnimation", length: animationTime * 2, easing: Easing.SinOut);
        }

        private async void ReadMoreLabel_Tapped(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;
            string url = Lang.WebsiteProductUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_InactiveHeadsetAccountPage";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
        }
    }
}
