/*
 * Runs a headset preparation walkthrough as a carousel of eight video steps, where the carousel's
 * selected index doubles as a CarouselSteps value. Page lifecycle overrides and carousel events
 * keep the Next button's text and enabled state in step with the current step and the headset
 * state. They also trigger permission prompts or electrode waiting at particular steps. Next and
 * Back share the areButtonsEnabled flag, which blocks repeat taps until an item finishes appearing
 * or an action completes. At the battery step, Next connects the headset through a modal
 * connection page, and at the last step it presents the tingle sub-page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Headset;
using ElraVo.Pages;
using ElraVo.ViewModels;
using ElraVo.Views;
using Xamarin.Forms;

namespace ElraVo.SubPages.Headset
{
	public partial class PrepareHeadsetChatActivitySubPage : HeadsetChatActivitySubPage
	{
		/// <summary>
		/// Item order must match CarouselSteps, because the selected index is cast to that enum.
		/// The last item has no video and sets CameraAssistedHeadsetPositioning instead.
		/// </summary>
		private readonly static List<VideoCarouselItemViewModel> CarouselItems = new List<VideoCarouselItemViewModel>
		{
			new VideoCarouselItemViewModel
			{
				Caption = Localization.Lang.FixHair_title,
				Text = Localization.Lang.FixHair_description,
				Video = "ms-appx:///fix_hair.mp4",
			},
			new VideoCarouselItemViewModel
			{
				Caption = Localization.Lang.WashForehead_title,
				Text = Localization.Lang.WashForehead_description,
				Video = "ms-appx:///clean.mp4",
			},
			new VideoCarouselItemViewModel
			{
				Caption = Localization.Lang.CheckBattery_title,
				Text = Localization.Lang.CheckBattery_description,
				Video = "ms-appx:///turn_on.mp4",
			},
			new VideoCarouselItemViewModel
			{
				Caption = Localization.Lang.PrepareElectrodes_title,
				Text = Localization.Lang.PrepareElectrodes_description,
				Video = "ms-appx:///prepare_pads.mp4",
			},
			new VideoCarouselItemViewModel
			{
				Caption = Localization.Lang.AttachElectrodes_title,
				Text = Localization.Lang.AttachElectrodes_description,
				Video = "ms-appx:///mount_pads.mp4",
			},
			new VideoCarouselItemViewModel
			{
				Caption = Localization.Lang.PutOnHeadset_title,
				Text = Localization.Lang.PutOnHeadset_description,
				Video = "ms-appx:///put_on_headset.mp4",
			},
			new VideoCarouselItemViewModel
			{
				Caption = Localization.Lang.AdjustPosition_title,
				Text = Localization.Lang.PutOnHeadset_description,
				Video = "ms-appx:///view_in_camera_no_ar.mp4"
			},
			new VideoCarouselItemViewModel
			{
				Caption = Localization.Lang.CameraPositioning_title,
				Text = Localization.Lang.CameraPositioning_description_no_ar,
				CameraAssistedHeadsetPositioning = true
			},
		};

		/// <summary>
		/// Values run 0 to 7 in declaration order and match CarouselItems indices. Comparisons such
		/// as "&gt;= PrepareElectrodes" depend on this order.
		/// </summary>
		private enum CarouselSteps
		{
			FixHair,
			WashForehead,
			CheckBattery,
			PrepareElectrodes,
			AttachElectrodes,
			PutOnHeadset,
			AdjustPosition,
			CameraPositioning,
		}

		/// <summary>
		/// Cleared whenever Next or Back is handled, and set again in Carousel_ItemAppeared or
		/// after an action that leaves the carousel where it is, so rapid taps move at most one
		/// step.
		/// </summary>
		private bool areButtonsEnabled;

		public PrepareHeadsetChatActivitySubPage()
		{
			InitializeComponent();

			UseBottomSafeAreaiOS = true;
			ShowToolbarMenuButton = false;
			ShowToolbarStimulationButton = false;
			ShowToolbarBackButton = false;
			AllowNativeBackButton = false;

			Carousel.ItemsSource = CarouselItems;
			Carousel.ItemAppearing += Carousel_ItemAppearing;
			Carousel.ItemAppeared += Carousel_ItemAppeared;

			Title = Localization.Lang.PrepareHeadset_Title;
		}

		/// <summary>
		/// Redoes the step-specific work for whatever step is showing when the page returns. For
		/// example, returning at AttachElectrodes (4) resumes electrode waiting because 4 &gt;= 3.
		/// </summary>
		public override async void OnAppearing()
		{
			base.OnAppearing();

			Carousel.StartCurrentVideo();

			UpdateNextButtonState();

			// The PrepareElectrodes check (>= 3) is tested before index 2, which is CheckBattery,
			// so at most one branch runs.
			if (Carousel.SelectedIndex == 0)
			{
				await HandleiOSNotificationPermissions();
			}
			else if (Carousel.SelectedIndex >= (int)CarouselSteps.PrepareElectrodes)
			{
				await StartWaitingForElectrodes();
			}
			else if (Carousel.SelectedIndex == 2)
			{
				await HandleAndroidLocationPermissions();
			}

			// This is a workaround to avoid issues when the adapter takes a bit
			// to be disabled, and the previous connection attempt fails.
			Headset.InitAdapter();
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			Carousel.StopCurrentVideo();

			HideCarouselWhenNotVisible();
		}

		public override async void OnAppeared()
		{
			base.OnAppeared();

			// If OnDisappearing hid the carousel, it is shown and laid out again before the video
			// restarts.
			if (Carousel.IsVisible == false)
			{
				Carousel.IsVisible = true;
				Carousel.ForceLayout();

				// Delay to avoid locked screen on iOS
				await Task.Delay(100);
			}

			Carousel.StartCurrentVideo();

			// When already connected, ConnectHeadset skips pushing the connection page, still runs
			// the helper, and advances past CheckBattery if the helper reports success.
			if (Carousel.SelectedIndex == 2
				&& Headset.IsConnected == true)
			{
				ConnectHeadset();
			}
		}

		private async Task HideCarouselWhenNotVisible()
		{
			// This is a bit of a hack: if the carousel is kept visible when dismissing this page, it might
			// cause crashes on Android.
			await Task.Delay(350);

			Carousel.IsVisible = false;
		}

		/// <summary>
		/// Raised as a new step starts to appear, before Carousel_ItemAppeared re-enables the
		/// buttons.
		/// </summary>
		private async void Carousel_ItemAppearing(PanCardView.CardsView carousel, PanCardView.EventArgs.ItemAppearingEventArgs args)
		{
			UpdateNextButtonState();

			if (Carousel.SelectedIndex == (int)CarouselSteps.PrepareElectrodes)
			{
				await StartWaitingForElectrodes();
			}
			else if (Carousel.SelectedIndex == (int)CarouselSteps.AttachElectrodes)
			{
				// When electrodes are not detected, the headset's last error is read. Only
				// ElectrodeDetectionPadUserClosed produces an alert; other codes are ignored here.
				if (Headset.AreElectrodesDetected() == false)
				{
					HeadsetErrorCode lastError = await Headset.ReadErrorCode();

					if (lastError == HeadsetErrorCode.ElectrodeDetectionPadUserClosed)
					{
						await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
							Localization.Lang.ElectrodeDetection_RemoveHeadset_title,
							Localization.Lang.ElectrodeDetection_RemoveHeadset_text,
							Localization.Lang.Alert_close);
					}
				}
			}
			else if (Carousel.SelectedIndex == (int)CarouselSteps.CheckBattery)
			{
				await HandleAndroidLocationPermissions();
			}
		}

		private void Carousel_ItemAppeared(PanCardView.CardsView view, PanCardView.EventArgs.ItemAppearedEventArgs args)
		{
			areButtonsEnabled = true;
		}

		private async void NextButton_Clicked(object sender, EventArgs e)
		{
			if (areButtonsEnabled == false)
			{
				return;
			}

			areButtonsEnabled = false;

			// Steps 0, 1 and 3 to 6 fall to the default branch and simply advance; the buttons
			// re-enable once the next item has appeared.
			CarouselSteps step = (CarouselSteps)Carousel.SelectedIndex;
			switch (step)
			{
				case CarouselSteps.CheckBattery:
					// A disconnected headset in DFU mode goes to recovery instead of a connection
					// attempt. The buttons are re-enabled at once because the carousel does not
					// move.
					if (Headset.IsConnected == false
						&& Headset.IsInDfuMode == true)
					{
						AttemptRecoverHeadset();

						areButtonsEnabled = true;
					}
					else
					{
						// Stays disabled during the connection; ConnectHeadset turns it back on
						// after the connection page is dismissed.
						NextButton.IsEnabled = false;

						await ConnectHeadset();
					}
					break;
				case CarouselSteps.CameraPositioning:
					// The tingle step inherits this page's OnlyTingle and StimulationSession, and
					// the buttons come back once presenting it completes.
					TingleChatActivitySubPage tinglePage = new TingleChatActivitySubPage
					{
						OnlyTingle = OnlyTingle,
						StimulationSession = StimulationSession,
					};

					await PresentActivitySubPage(tinglePage);

					areButtonsEnabled = true;
					break;
				default:
					{
						Carousel.SelectedIndex++;
					}
					break;
			}
		}

		private async void BackButton_Clicked(object sender, EventArgs e)
		{
			if (areButtonsEnabled == false)
			{
				return;
			}

			areButtonsEnabled = false;

			// Back steps the carousel back one item, or dismisses this sub-page when on the first
			// step.
			if (Carousel.SelectedIndex > 0)
			{
				Carousel.SelectedIndex--;
			}
			else
			{
				await Dismiss(SubPageTransition.SlideHorizontal);
			}
		}

		private async Task ConnectHeadset()
		{
			if (ParentContainer == null)
			{
				return;
			}

			// The helper is disposed in the finally block on every exit from the try. The modal
			// page is pushed only when not yet connected, and its Dismissed handler cancels the
			// connection in progress.
			HeadsetConnectionHelper connectionHelper = new HeadsetConnectionHelper(ParentContainer);
			try
			{
				HeadsetConnectionPage connectionPage = new HeadsetConnectionPage();

				if (Headset.IsConnected == false)
				{
					connectionPage.Dismissed += async () =>
					{
						await connectionHelper.CancelConnection();
					};
					await Navigation.PushModalAsync(connectionPage, true);
				}

				connectionHelper.ConnectionStateChanged += (HeadsetConnectionHelper.HeadsetConnectionState state, string message) =>
				{
					// Only the two scanning states show progress with a cancel option; every other
					// state shows progress without one.
					if (state == HeadsetConnectionHelper.HeadsetConnectionState.Scanning
						|| state == HeadsetConnectionHelper.HeadsetConnectionState.ScanningError
						)
					{
						connectionPage.ShowProgressWithCancel(message);
					}
					else
					{
						connectionPage.ShowProgressWithoutCancel(message);
					}
				};
				bool isConnected = await connectionHelper.ConnectAndInitHeadset();

				// If the license has been activated now, it needs to be uploaded.
				if (connectionHelper.WasLicenseActivatedNow == true)
				{
					connectionPage.ShowProgressWithoutCancel(Localization.Lang.ConnectHeadset_VerifyingActivationCode);
					// Each message stays on screen for two seconds, four seconds in total before
					// the page closes.
					await Task.Delay(2000);
					connectionPage.ShowDone(Localization.Lang.ConnectHeadset_Done);
					await Task.Delay(2000);
				}
				await connectionPage.Dismiss();

				NextButton.IsEnabled = true;
				areButtonsEnabled = true;

				// On success the carousel moves past CheckBattery. On failure it stays put, and
				// the whole sub-page is dismissed only when the helper flags an unexpected error.
				if (isConnected == true)
				{
					Carousel.SelectedIndex++;
				}
				else
				{
					if (connectionHelper.IsUnexpectedError)
					{
						await Dismiss(SubPageTransition.SlideHorizontal);
					}
				}
			}
			finally
			{
				connectionHelper?.Dispose();
			}
		}

		private async Task StartWaitingForElectrodes()
		{
			// A disconnected headset is reported as a Disconnected error instead of starting the
			// electrode wait.
			if (Headset.IsConnected == false)
			{
				await RespondWithHeadsetError(HeadsetErrorCode.Disconnected);
				return;
			}

			await EnterWaitForElectrodes();
		}

		private void UpdateNextButtonState()
		{
			CarouselSteps step = (CarouselSteps)Carousel.SelectedIndex;

			// For example, at CheckBattery (2) with no connection the button reads as the connect
			// label; every other case uses the default label.
			NextButton.Text = (step == CarouselSteps.CheckBattery && Headset.IsConnected == false)
				? Localization.Lang.ConnectionFlow_NextButton_connect
				: Localization.Lang.ConnectionFlow_NextButton_default;

			// Steps after AttachElectrodes (PutOnHeadset, AdjustPosition, CameraPositioning)
			// depend on IsRampUpAllowed. AttachElectrodes depends on electrode detection, and
			// steps 0 to 3 are always enabled.
			if (step > CarouselSteps.AttachElectrodes)
			{
				NextButton.IsEnabled = Headset.IsRampUpAllowed();
			}
			else if (step == CarouselSteps.AttachElectrodes)
			{
				NextButton.IsEnabled = Headset.AreElectrodesDetected();
			}
			else
			{
				NextButton.IsEnabled = true;
			}
		}

		protected override async void OnStimulationStatusChanged(HeadsetStimulationStatus status)
		{
			// Button state is refreshed on every status change, even on steps before
			// PrepareElectrodes.
			UpdateNextButtonState();

			// Only handle status updates once when we have connected the headset
			if (Carousel.SelectedIndex >= (int)CarouselSteps.PrepareElectrodes)
			{
				// Idle restarts the electrode wait, ElectrodesDetected moves to waiting for the
				// user, and Fault reports the headset's last error. Any other status is ignored.
				switch (status)
				{
					case HeadsetStimulationStatus.Idle:
						await EnterWaitForElectrodes();
						break;
					case HeadsetStimulationStatus.ElectrodesDetected:
						await EnterWaitForUser();
						break;
					case HeadsetStimulationStatus.Fault:
						await RespondWithHeadsetError(Headset.LastError);
						break;
				}

			}
		}
	}
}
