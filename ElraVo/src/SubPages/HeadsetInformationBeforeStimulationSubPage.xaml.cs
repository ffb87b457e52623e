/*
 * Code-behind for a Xamarin.Forms sub-page shown before stimulation begins. The constructor sets
 * the toolbar title and shows the back button but hides the stimulation button. One button moves
 * on to a precautions agreement sub-page through the parent container. The other handlers open
 * external pages in the browser, each wrapped in an exit warning.
 */
using System;
using ElraVo.Localization;
using ElraVo.Utils;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetInformationBeforeStimulationSubPage : BaseSubPage
    {
        public HeadsetInformationBeforeStimulationSubPage()
        {
            InitializeComponent();

            Title = Lang.MainMenuItem_StimulationSchedule;
            ShowToolbarBackButton = true;
            ShowToolbarStimulationButton = false;
        }

        private async void StartStimulatingButton_Clicked(object sender, EventArgs e)
        {
            // Without a parent container there is nowhere to present the next sub-page, so the
            // click does nothing.
            if (ParentContainer == null)
                return;

            await ParentContainer.PresentSubPage(new PrecautionsAgreementSubPage(), SubPageTransition.SlideHorizontal);
        }

        private async void HearFromUsersButton_Clicked(object sender, EventArgs e)
        {
            // The localized reviews address gets UTM query parameters appended that tag the visit
            // as coming from this page.
            var url = Lang.UserReviewsUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=App_HeadsetInfoPage";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
            // Tracking runs only after the awaited exit-warning call has returned.
            App.AppManager.TrackingManager.TrackHeadsetInformationClicked();
        }

        /// <summary>
        /// The logo handlers differ only in the fixed article address they open.
        /// </summary>
        private async void NewScientistLogo_Clicked(object sender, EventArgs e)
        {
            var url = "https://www.newscientist.com/article/2221743-europes-first-home-brain-zap-device-for-depression-launched-in-uk/";            
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
        }

        private async void GlamourLogo_Clicked(object sender, EventArgs e)
        {
            var url = "https://www.glamourmagazine.co.uk/article/flow-headset-depression-treatment-review";            
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
        }

        private async void TheTimesLogo_Clicked(object sender, EventArgs e)
        {
            var url = "https://www.thetimes.co.uk/article/could-this-headset-stop-me-needing-antidepressants-58w7908qb";            
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
        }
    }
}
