/*
 * Shows a paused stimulation session and lets the user resume or end it. While the page is
 * visible, it listens for headset stimulation status changes. On appearing with a connected
 * headset, and whenever the headset reports Idle, it asks the headset to wait for electrodes. When
 * electrodes are detected, it moves on to waiting for the user. When the headset is disconnected,
 * Resume reconnects through a modal connection page before entering the electrode wait, and each
 * of these paths ends by refreshing the labels and button through UpdateGuiState.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.Localization;
using ElraVo.Headset;
using ElraVo.Pages;
using System.Threading.Tasks;
using ElraVo.SubPages.ChatActivitySubPages;

namespace ElraVo.SubPages.Stimulation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PausedStimulationSubPage : BaseChatActivitySubPage
	{
		readonly BaseHeadset headset;

		StimulationSessionController StimulationSession { get; }

		public PausedStimulationSubPage(StimulationSessionController stimulationSession)
		{
			InitializeComponent();

			Title = Lang.PausedStimulationSubPage_Title;

			// Back and toolbar navigation are hidden, so the user leaves this page only through
			// Resume or End.
			AllowNativeBackButton = false;
			ShowToolbarMenuButton = false;
			ShowToolbarBackButton = false;
			ShowToolbarStimulationButton = false;

			StimulationSession = stimulationSession;

			headset = App.AppManager.Headset;

			// Fills the labels before the page first appears.
			UpdateGuiState();
		}

		public override async void OnAppearing()
		{
			base.OnAppearing();

			// Removed again in OnDisappearing, so status events refresh the page only while it is
			// shown.
			headset.StimulationStatusChanged += OnStimulationStatusChanged;

			if (headset.IsConnected)
				await EnterWaitForElectrodes();
			UpdateGuiState();
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			headset.StimulationStatusChanged -= OnStimulationStatusChanged;
		}

		async void ResumeSessionButton_Clicked(object sender, EventArgs e)
		{
			// Blocks a second press while the session starts or a reconnect runs; UpdateGuiState
			// sets the button again afterwards.
			ResumeSessionButton.IsEnabled = false;

			if (headset.IsConnected)
			{
				await StimulationSession.Start();
			}
			else
			{
				if (ParentContainer is null)
					return;

				// The helper is disposed when this handler returns, after the connection page has
				// been dismissed.
				using var connectionHelper = new HeadsetConnectionHelper(ParentContainer);
				HeadsetConnectionPage connectionPage = new HeadsetConnectionPage();
				// Closing the modal page cancels the pending connection attempt.
				connectionPage.Dismissed += async () =>
				{
					await connectionHelper.CancelConnection();
				};
				await Navigation.PushModalAsync(connectionPage);

				connectionHelper.ConnectionStateChanged += (state, message) =>
				{
					// Only the scanning states give the user a cancel option.
					if (state is HeadsetConnectionHelper.HeadsetConnectionState.Scanning
						|| (state is HeadsetConnectionHelper.HeadsetConnectionState.ScanningError))
						connectionPage.ShowProgressWithCancel(message);
					else
						connectionPage.ShowProgressWithoutCancel(message);
				};

				Boolean isConnected = await connectionHelper.ConnectHeadset();
				await connectionPage.Dismiss();

				if (isConnected)
					await EnterWaitForElectrodes();
				UpdateGuiState();
			}
		}

		async void EndSessionButton_Clicked(object sender, EventArgs e)
		{
			bool confirmation = await Application.Current.MainPage.DisplayAlert(
				Lang.EndSessionAlert_title,
				Lang.EndSessionAlert_text,
				Lang.EndSessionAlert_EndButton_title,
				Lang.EndSessionAlert_ContinueButton_title);
			if (confirmation)
			{
				await StimulationSession.Abort();
			}
		}

		void UpdateGuiState()
		{
			// Example: 150 seconds gives 2.5, shown as 2 minutes because the cast truncates.
			double minutesLeft = StimulationSession.SecondsLeft / 60.0;
			RemainingTimeLabel.Text = String.Format(Lang.ContinueStimulation_Description_text1, (int)minutesLeft);

			if (headset.IsConnected)
			{
				ResumeSessionButton.Text = Lang.StoppedViewController_Resume;
				// Resume stays disabled until the headset allows ramp-up.
				ResumeSessionButton.IsEnabled = headset.IsRampUpAllowed();
				StatusLabel.Text = (headset.StimulationStatus == HeadsetStimulationStatus.WaitForElectrodes) ? Lang.StoppedViewController_Stimulation_paused_wait_for_electrodes : Lang.StoppedViewController_paused_stimulation;
			}
			else
			{
				StatusLabel.Text = Lang.PausedStimulation_headset_diconnected_Press_reconnect;
				ResumeSessionButton.Text = Lang.PausedStimulationChatSubView_Reconnect;
				ResumeSessionButton.IsEnabled = true;
			}
		}

		private async void OnStimulationStatusChanged(HeadsetStimulationStatus status)
		{
			System.Console.WriteLine("PausedStimulationChatActivitySubPage OnStimulationStatusChanged " + status.ToString());
			// Any other status only refreshes the GUI.
			switch (status)
			{
				case HeadsetStimulationStatus.Idle:
					await EnterWaitForElectrodes();
					break;

				case HeadsetStimulationStatus.ElectrodesDetected:
					await EnterWaitForUser();
					break;
			}
			UpdateGuiState();
		}

		async Task EnterWaitForElectrodes()
		{
			// Charger and stimulation status exceptions are swallowed, so the caller's
			// UpdateGuiState still runs and shows the headset's actual state.
			try
			{
				await headset.StartWaitingForElectrodes();
			}
			catch (ChargerConnectedException)
			{ }
			catch (StimulationStatusException)
			{ }
		}

		async Task EnterWaitForUser()
		{
			// Swallows the same two exceptions as EnterWaitForElectrodes.
			try
			{
				await headset.StartWaitingForUser();
			}
			catch (ChargerConnectedException)
			{ }
			catch (StimulationStatusException)
			{ }
		}
	}
}
