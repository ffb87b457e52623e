/*
 * Shows the privacy policy in a web view built from the API base URL and app language, and labels
 * the checkbox with the loaded page's title. Next stays enabled only while the box is checked;
 * pressing it records the privacy agreement and opens MainPage. Each time the page appears, user
 * data is refreshed, and MainPage opens at once if the agreement is already approved. The
 * isMainPageLoading flag is shared by both paths so MainPage is shown at most once.
 */
using System.Threading.Tasks;
using ElraVo.Managers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyAgreementPage : BasePage {
        /// <summary>
        /// Set just before showing MainPage; whichever path sets it first wins.
        /// </summary>
        private bool isMainPageLoading;

        public PrivacyAgreementPage() {
            InitializeComponent();

            UseBottomSafeAreaiOS = true;

            // Enabled again only through AcceptPolicyCheckBox_CheckedChanged.
            NextButton.IsEnabled = false;

            WebView.Source = App.AppManager.ApiUrlBase + "app/sign_up/privacy/" + App.AppManager.Language;
            WebView.Navigated += WebView_Navigated;

            AcceptPolicyCheckBox.Color = (Color) Application.Current.Resources["FlowBlueLightColor"];
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Not awaited, so appearing is not delayed by the user data refresh.
            CheckIsPrivacyApproved();
        }

        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e) {
            // Runs after every navigation, so the label follows the current document's title.
            var title = await WebView.EvaluateJavaScriptAsync("document.title");
            CheckBoxLabel.Text = title;
        }

        private void OnCheckBoxLabelClicked(object sender, System.EventArgs e) {
            var curChecked = AcceptPolicyCheckBox.IsChecked;
            // Flipping IsChecked also raises CheckedChanged, which updates NextButton.
            AcceptPolicyCheckBox.IsChecked = !curChecked;
        }

        private async void NextButton_OnClicked(object sender, System.EventArgs e) {
            if (AcceptPolicyCheckBox.IsChecked) {
                NextButton.IsActivityIndicatorVisible = true;

                await App.AppManager.UserManager.SetAgreement(AgreementType.Privacy);

                // Checked after the await because CheckIsPrivacyApproved may have started MainPage
                // meanwhile.
                if (isMainPageLoading) return;
                isMainPageLoading = true;

                await App.PageController.ShowPage(new MainPage());
            }
        }

        private void AcceptPolicyCheckBox_CheckedChanged(object sender, System.EventArgs e) {
            NextButton.IsEnabled = AcceptPolicyCheckBox.IsChecked;
        }

        protected override bool OnBackButtonPressed() {
            // no back button if this is the initial privacy page
            return Navigation.NavigationStack.Count == 1;
        }

        private async Task CheckIsPrivacyApproved() {
            if (isMainPageLoading) return;

            await App.AppManager.UserManager.UpdateUserData();
            if (App.AppManager.UserManager.HasApprovedAgreement(AgreementType.Privacy)) {
                // Checked again because the flag may have been set during UpdateUserData.
                if (isMainPageLoading) return;
                isMainPageLoading = true;

                Device.BeginInvokeOnMainThread(() => {
                    App.PageController.ShowPage(new MainPage());
                });
            }
        }
    }
}
