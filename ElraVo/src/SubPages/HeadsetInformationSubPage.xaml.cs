/*
 * Sub-page that offers outside links and moves on to the stimulation schedule, either when the
 * headset reports that stimulation started or when the user says they own a headset. The
 * constructor subscribes to the headset's StimulationStarted event and OnRemoved unsubscribes, so
 * the handler lives only while the page is attached. Every link opens through ExitWarning, and
 * both routes to the schedule share ShowStimulationSchedule.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Headset;
using ElraVo.Utils;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HeadsetInformationSubPage
	{
		public HeadsetInformationSubPage()
		{
			InitializeComponent();

			Title = "";

			// The shared headset object holds a reference to this page until the matching
			// unsubscribe in OnRemoved runs.
			App.AppManager.Headset.StimulationStarted += Headset_OnStimulationStarted;
		}

		public override void OnRemoved()
		{
			base.OnRemoved();

			App.AppManager.Headset.StimulationStarted -= Headset_OnStimulationStarted;
		}

		private async void Headset_OnStimulationStarted()
		{
			await ShowStimulationSchedule();
		}

		private async void HeadsetInformationButton_Clicked(object sender, EventArgs e)
		{
			var url = Localization.Lang.UserReviewsUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=App_HeadsetInfoPage";
			await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);

			// Tracking runs only after the browser call has been awaited.
			App.AppManager.TrackingManager.TrackHeadsetInformationClicked();
		}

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

		private async void HaveHeadset_Clicked(object sender, EventArgs e)
		{
			// The flag is saved before navigating, so it persists even if presenting fails.
			App.AppManager.UserManager.CurrentUserSettings.HasHeadset = true;
			App.AppManager.UserManager.SaveUserSettings();
			
			await ShowStimulationSchedule();
		}

		private async Task ShowStimulationSchedule()
		{
			// With no container there is nowhere to present, so nothing happens.
			if (ParentContainer == null)
				return;

			await ParentContainer.PresentSubPage(new StimulationScheduleSubPage(), SubPageTransition.SlideHorizontal);
			// Null-conditional because the container may be cleared during the awaited
			// presentation; removing this page triggers OnRemoved, which detaches the event
			// handler.
			ParentContainer?.RemoveSubPage(this);
		}
	}
}
