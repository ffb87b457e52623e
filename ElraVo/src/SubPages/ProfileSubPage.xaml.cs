/*
 * Builds the profile screen from two data sources. When the page appears, it asks for the user
 * profile and the stimulation schedule, each with one callback for cached data and one for freshly
 * loaded data. Profile data becomes a MADRS graph view model, bound once the page's entry
 * transition has finished. Schedule data becomes a sessions view model on the graph's
 * completed-sessions label. Changes to the graph's visible time span are passed on to that
 * sessions view model.
 */
using System;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.ViewModels;
using ElraVo.Views;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using ElraVo.Utils;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileSubPage : BaseSubPage
    {
        public ProfileSubPage()
        {
            InitializeComponent();
            Title = Lang.MainMenuItem_Profile;
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Each loader gets two callbacks. The cached one always redraws; the loaded one can
            // skip redrawing through its isUpdated flag.
            App.AppManager.UserManager.LoadUserProfile(CachedUserProfileLoaded,UserProfileLoaded);
            App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadResponse(CachedStimulationScheduleLoaded, StimulationScheduleLoaded);
        }
        private void UserProfileLoaded(UserProfileResponseModel userProfile, bool? isUpdated)
        {
            // Only an explicit false skips the redraw, keeping what the cached data showed. Both
            // null and true redraw.
            if (isUpdated == false)
                return;

            ShowUserProfile(userProfile);
        }

        private void CachedUserProfileLoaded(UserProfileResponseModel userProfile)
        {
            ShowUserProfile(userProfile);
        }

        private async Task ShowUserProfile(UserProfileResponseModel userProfile)
        {
            // Binding waits for the entry transition to finish. If MadrsResults is null, the graph
            // keeps whatever binding context it had before.
            await WaitForTransitionIn();

            if (userProfile.MadrsResults != null)
            {
                MadrsGraphViewModel madrsViewModel = new MadrsGraphViewModel(userProfile.MadrsResults, ParentContainer);
                madrsViewModel.VisibleTimeSpanChanged += MadrsViewModel_VisibleTimeSpanChanged;
                MadrsGraphView.BindingContext = madrsViewModel;
            }
        }

        private void MadrsViewModel_VisibleTimeSpanChanged(DateTime startDate, DateTime endDate)
        {
            // This is null until a schedule has loaded, so the null-conditional call drops any
            // range changes made before then.
            StimulationSessionsViewModel viewModel = MadrsGraphView.CompletedStimulationsLabel.BindingContext as StimulationSessionsViewModel;
            viewModel?.SetRange(startDate, endDate);
        }

        private void StimulationScheduleLoaded(StimulationScheduleResponseModel stimulationSchedule, bool? isUpdated)
        {
            if (isUpdated == false)
                return;

            ShowStimulatedTime(stimulationSchedule);
        }

        private void CachedStimulationScheduleLoaded(StimulationScheduleResponseModel stimulationSchedule)
        {
            ShowStimulatedTime(stimulationSchedule);
        }

        private void ShowStimulatedTime(StimulationScheduleResponseModel stimulationSchedule)
        {
            StimulationSessionsViewModel viewModel = new StimulationSessionsViewModel(stimulationSchedule);
            // Each schedule load replaces the label's view model, so later time-span changes apply
            // to the newest one.
            MadrsGraphView.CompletedStimulationsLabel.BindingContext = viewModel;

            // For example, a count of 0 shows the headset info, and a count of 3 hides it.
            HeadsetInfo.IsVisible = viewModel.CompletedSessionsCount == 0;
        }

        private async void GetYourHeadsetButton_Clicked(object sender, EventArgs e)
        {
            // Campaign query parameters are appended to the shop URL, and opening it goes through
            // the exit warning helper.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Lang.WebsiteShopUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_ProfilePage"), false, true);
        }
    }
}
