/*
 * Backs the settings screen, where each tapped item either pushes another subpage onto
 * ParentContainer with a horizontal slide or opens a web page in the browser behind an exit
 * warning. Appearing asks the user manager to load the profile, and the two callbacks it passes
 * decide whether the community item shows. The reading speed slider edits
 * CurrentUserSettings.TextTimeoutMultiplier directly. Disappearing saves those settings, so
 * changes made while the page is shown are persisted only then.
 */
using System;
using Acr.UserDialogs;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Managers;
using ElraVo.Localization;
using ElraVo.SubPages.ClinicConnection;
using ElraVo.SubPages.Flownauts;
using ElraVo.SubPages.Licensing;
using ElraVo.Utils;
using ElraVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsSubPage : BaseSubPage
    {
        public SettingsSubPage()
        {
            //Config page
            InitializeComponent();

            Title = Lang.MainMenuItem_Settings;

            // The slider shows the multiplier mirrored inside its range, so a larger multiplier
            // sits further left. For example, with Minimum 0.5 and Maximum 2, a multiplier of 0.5
            // puts the thumb at 2.0.
            ReadingSpeedSlider.Value = ReadingSpeedSlider.Minimum + ReadingSpeedSlider.Maximum - App.AppManager.UserManager.CurrentUserSettings.TextTimeoutMultiplier;

            // When there is no current user the email argument is null, and string.Format renders
            // it as empty text.
            LogOutItem.Description = string.Format(Lang.ProfileSubPage_EmailInfo, App.AppManager.UserManager.CurrentUser?.Email);
        }

        #region Period methods

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Both callbacks end in UserProfileUpdated, so the community item is refreshed
            // whichever one the user manager calls.
            App.AppManager.UserManager.LoadUserProfile(UserProfileUpdated, UserProfileReceived);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Persists any reading speed change made by the slider handler while the page was
            // open.
            App.AppManager.UserManager.SaveUserSettings();
        }

        #endregion

        #region Callback methods

        private void UserProfileReceived(UserProfileResponseModel userProfile, bool? isUpdated)
        {
            // Only an explicit false is skipped; a null or true flag still refreshes the page.
            if (isUpdated == false) { return; }
            UserProfileUpdated(userProfile);
        }

        private void UserProfileUpdated(UserProfileResponseModel userProfile)
        {
            //Check if facebook community item need to be shown
            bool show = Config.ShowFacebookCommunityLink && (userProfile.StimulatedTime >= 3600 || userProfile.CompletedSessions >= 5);
            // The item and its separator are toggled together so no stray divider remains when the
            // item is hidden.
            FacebookItem.IsVisible = show;
            FacebookItemSeparator.IsVisible = show;
        }

        /// <summary>
        /// Reads the cached main license response; a null response, license or key at any step
        /// selects the inactive account page instead.
        /// </summary>
        private async void HeadsetAccountItem_Tapped()
        {
            //Check if the user has a license
            if ((await App.AppManager.UserManager.MainLicenseResponseCacher.LoadCachedResponse())?.License?.Key != null)
            {
                //Show licences subPage
                ParentContainer?.PresentSubPage(
                    new HeadsetAccountSubPage(),
                    SubPageTransition.SlideHorizontal);
            }
            else
            {
                //Present getstarted subpage explaining how to get a free license
                ParentContainer?.PresentSubPage(
                    new InactiveHeadsetAccountSubPage(),
                    SubPageTransition.SlideHorizontal);
            }
        }

        private void ShopItem_Tapped()
        {
            // Open the web site
            ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync($"{Lang.WebsiteShopUrl}/?utm_source=flow_app&utm_medium=app&utm_campaign=App_settings"));
        }

        private void ScientificSourcesItem_Tapped()
        {
            // The query carries tracking parameters, the current user's email (empty when no user)
            // and the app package name.
            var userSourcesParams = $"?utm_source=flow_app&utm_medium=app&utm_campaign=app_sources&u={App.AppManager.UserManager.CurrentUser?.Email}&a={AppInfo.PackageName}";
            var completeSourcesUrl = Config.SourcesUrl.Value + userSourcesParams;

            // Open the URL
            ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(completeSourcesUrl));
        }

        private void CertificationsItem_Tapped()
        {
            // When ParentContainer is null, the tap does nothing.
            ParentContainer?.PresentSubPage(
               new CertificationsSubPage(),
               SubPageTransition.SlideHorizontal);
        }

        private void ArchiveItem_Tapped()
        {
            ParentContainer?.PresentSubPage(
               new ArchiveSubPage(),
               SubPageTransition.SlideHorizontal);
        }

        private void ClinicItem_Tapped()
        {
            ParentContainer?.PresentSubPage(
               new ClinicConnectionsSubPage(),
               SubPageTransition.SlideHorizontal);
        }

        private void FlownautsItem_Tapped()
        {
            ParentContainer?.PresentSubPage(
                new FlownautsStatusSubPage(),
                SubPageTransition.SlideHorizontal);
        }

        private void FacebookItem_Tapped()
        {
            // Opens the fixed community group page, only after the user accepts the exit warning.
            ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync("https://www.facebook.com/groups/examplecommunity/"));
        }

        private void HelplinesItem_Tapped()
        {
            ParentContainer?.PresentSubPage(
               new HelpLinesSubPage(),
               SubPageTransition.SlideHorizontal);
        }

        private void SupportItem_Tapped()
        {
            var url = $"{Config.ContactUsUrl.Value}?utm_source=flow_app&utm_medium=app&utm_campaign=App_ProfilePage";

            ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
        }

        private void ReadingSpeedSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            //We subtract value from the sum of minimum and maximum because we invert it before showing on slider (so the left is a slower position)
            double multiplier = (double)ReadingSpeedSlider.Minimum + ReadingSpeedSlider.Maximum - ReadingSpeedSlider.Value;
            // The mirrored value is narrowed to float for storage; saving happens later in
            // OnDisappearing.
            App.AppManager.UserManager.CurrentUserSettings.TextTimeoutMultiplier = (float)multiplier;
        }

        private void PrivacyPolicyItem_Tapped()
        {
            // Open the web site
            ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync($"{App.AppManager.ApiUrlBase}app/sign_up/privacy/{App.AppManager.Language}"));
        }

        private void LogOutItem_Tapped()
        {
            // Log out the user
            try
            {
                // Logout is refused with UserIsStimulatingException, which is answered with an
                // alert; any other exception is not caught here.
                App.AppManager.UserManager.LogoutUser();
            }
            catch (UserIsStimulatingException)
            {
                UserDialogs.Instance.Alert(Lang.ProfileSubPage_Logout_not_possible, Lang.ProfileSubPage_Logout_not_possible_Title);
            }
        }

        /// <summary>
        /// Unlike the other items, deleting the account goes through a dedicated subpage rather
        /// than acting right here.
        /// </summary>
        private void DeleteAccountItem_Tapped()
        {
            // Open the delete account subPage
            ParentContainer?.PresentSubPage(
                new ElraVo.SubPages.DeleteAccountSubPage(),
                SubPageTransition.SlideHorizontal);
        }

        #endregion
    }
}
