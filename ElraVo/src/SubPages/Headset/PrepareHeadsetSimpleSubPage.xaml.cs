/*
 * Walks the user through getting a headset ready for a stimulation session as a short checklist:
 * turn it on, attach pads, put it on, then check placement in a camera mirror. The current step is
 * never chosen by the user. DetectCurrentStep derives it from the headset's connection, DFU mode
 * and stimulation status, and it runs on appear, after each connection attempt and on every status
 * change. GotoStep then redraws the checklist and starts the action for that step, such as
 * connecting or waiting for electrodes. A HeadsetConnectionHelper is created on first appearance
 * and is cancelled and disposed when the page is removed.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Headset
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrepareHeadsetSimpleSubPage : HeadsetChatActivitySubPage
    {
        /// <summary>
        /// The order of these members matters: GotoStep compares them as integers to decide which
        /// checkmarks show, so the checklist steps must stay in the order they are done.
        /// </summary>
        private enum Steps { None, Error, TurnOnHeadset, AttachPads, PutOnHeadset, CameraAsMirror }
        private Steps currentStep = Steps.None;
        private HeadsetConnectionHelper connectionHelper;
        /// <summary>
        /// Stops a second ConnectAndInitHeadset from starting while one is running. ConnectHeadset
        /// is reached both from OnAppeared and from GotoStep.
        /// </summary>
        private bool isConnecting;
        /// <summary>
        /// Holds the result of the last ConnectAndInitHeadset. While false, DetectCurrentStep stays
        /// on TurnOnHeadset even if the headset reports a connection.
        /// </summary>
        private bool isStimulationAllowed;
        /// <summary>
        /// Set by OnRemoved so that a connection attempt finishing afterwards does not drive the
        /// checklist again.
        /// </summary>
        private bool isPageRemoved;

        public PrepareHeadsetSimpleSubPage()
        {
            InitializeComponent();

            UseBottomSafeAreaiOS = true;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            ShowToolbarBackButton = true;
            AllowNativeBackButton = true;
            Title = Lang.PrepareHeadset_Title;

            // Only the CameraAsMirror step enables the start button.
            StartButton.IsEnabled = false;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            Headset.InitAdapter();
            HandleRemainingTimeToday();
            HandleAndroidLocationPermissions();
        }

        public override async void OnAppeared()
        {
            base.OnAppeared();

            // The helper needs the parent container. It is built only once, on the first
            // appearance that has a container.
            if (connectionHelper == null && ParentContainer != null)
            {
                connectionHelper = new HeadsetConnectionHelper(ParentContainer);
                connectionHelper.ConnectionStateChanged += ConnectionHelper_ConnectionStateChanged;
            }

            // The current step is detected only after the page has finished sliding in.
            await WaitForTransitionIn();

            await DetectCurrentStep();

            if (currentStep == Steps.TurnOnHeadset)
            {
                ConnectHeadset();
            }
        }

        public override async void OnRemoved()
        {
            // These flags are reset before the awaited cancellation. This keeps a ConnectHeadset
            // call that is still in flight from calling DetectCurrentStep on a removed page.
            currentStep = Steps.None;
            isPageRemoved = true;

            VideoView.HideCameraMirror();

            if (connectionHelper != null)
            {
                await connectionHelper.CancelConnection();
                connectionHelper.Dispose();
            }

            isStimulationAllowed = false;
        }

        private void HandleRemainingTimeToday()
        {
            // A null session makes the comparison false, so the label falls back to a single
            // space. For example, with 754 seconds left the label shows 12 minutes, because the
            // value is truncated.
            if (StimulationSession?.SecondsElapsed > 0)
            {
                var minutes = (int)(StimulationSession.SecondsLeft / 60);
                RemainingTimeLabel.Text = string.Format(Lang.PrepareHeadsetSimple_RemainingTime, minutes);
            }
            else
            {
                RemainingTimeLabel.Text = " ";
            }
        }

        private async Task ConnectHeadset()
        {
            // Returns at once on repeated calls while connecting, before the helper exists, or
            // after removal.
            if (isConnecting || connectionHelper == null || isPageRemoved)
            {
                return;
            }

            isConnecting = true;

            isStimulationAllowed = await connectionHelper.ConnectAndInitHeadset();

            isConnecting = false;

            // An unexpected error closes this page instead of showing a step.
            if (connectionHelper.IsUnexpectedError)
            {
                await Dismiss(SubPageTransition.SlideHorizontal);
                return;
            }
            else if (!isPageRemoved)
            {
                await DetectCurrentStep();
            }
        }

        private async void ConnectionHelper_ConnectionStateChanged(HeadsetConnectionHelper.HeadsetConnectionState state, string message)
        {
            // A scanning error shows its message on the error step. Any other state puts the
            // message in the progress text instead.
            if (state == HeadsetConnectionHelper.HeadsetConnectionState.ScanningError)
            {
                VideoView.ErrorMessage = message;
                await GotoStep(Steps.Error);
            }
            else
            {
                VideoView.ProgressText = message;
            }

            // When a non-error state arrives during the error step, the page returns to
            // TurnOnHeadset, which starts ConnectHeadset again through GotoStep.
            if (state != HeadsetConnectionHelper.HeadsetConnectionState.ScanningError && currentStep == Steps.Error)
            {
                await GotoStep(Steps.TurnOnHeadset);
            }
        }

        protected override async void OnHeadsetDisconnected()
        {
            base.OnHeadsetDisconnected();

            // Only the pending connection attempt is cancelled here. The helper stays usable.
            if (connectionHelper != null)
            {
                await connectionHelper.CancelConnection();
            }
        }

        private async Task StartWaitingForElectrodes()
        {
            if (Headset.IsConnected)
            {
                await EnterWaitForElectrodes();
            }
        }

        /// <summary>
        /// The checks run in a fixed order: DFU mode first, then connection and permission, then
        /// stimulation status. A status not listed in the switch leaves the current step unchanged.
        /// </summary>
        private async Task DetectCurrentStep()
        {
            // In DFU mode start trying to recover
            if (Headset.IsInDfuMode)
            {
                AttemptRecoverHeadset();
                return;
            }

            // Headset not connected
            if (!Headset.IsConnected || !isStimulationAllowed)
            {
                await GotoStep(Steps.TurnOnHeadset);
                return;
            }

            switch (Headset.StimulationStatus)
            {
                // Not started and just connected
                case HeadsetStimulationStatus.Idle:
                case HeadsetStimulationStatus.WaitForElectrodes:
                    await GotoStep(Steps.AttachPads);
                    return;

                case HeadsetStimulationStatus.WaitForUser:
                case HeadsetStimulationStatus.ElectrodesDetected:
                    await GotoStep(Steps.PutOnHeadset);
                    return;

                case HeadsetStimulationStatus.UserDetected:
                    await GotoStep(Steps.CameraAsMirror);
                    return;

                case HeadsetStimulationStatus.Fault:
                    await Dismiss(SubPageTransition.SlideHorizontal);
                    return;
            }
        }

        private async Task GotoStep(Steps step)
        {
            // Skipping a repeat of the same step keeps status events that arrive again from
            // replaying the video and restarting its action.
            if (currentStep == step)
            {
                return;
            }

            currentStep = step;

            // The start button is disabled on every step change; only the CameraAsMirror branch
            // below enables it again.
            StartButton.IsEnabled = false;

            // Indicators and checkmarks
            TurnOnHeadsetCheckMark.IsVisible = (int)currentStep > (int)Steps.TurnOnHeadset;
            // For PutOnHeadset (4), the TurnOnHeadset (2) and AttachPads (3) checkmarks show but
            // this one does not. The Error step (1) and None (0) show no checkmarks.
            AttachPadsCheckMark.IsVisible = (int)currentStep > (int)Steps.AttachPads;
            PutOnHeadsetCheckMark.IsVisible = (int)currentStep > (int)Steps.PutOnHeadset;

            TurnOnHeadsetPointer.IsVisible = currentStep == Steps.TurnOnHeadset;
            AttachPadsPointer.IsVisible = currentStep == Steps.AttachPads;
            PutOnHeadsetPointer.IsVisible = currentStep == Steps.PutOnHeadset;

            // Labels
            var resLabel = (Application.Current.Resources["TextLabelBlack"] as Style);
            var resLabelBlack = (Application.Current.Resources["TextLabelBlackBold"] as Style);
            
            // Only the label of the active step is bold.
            TurnOnHeadsetLabel.Style = (currentStep == Steps.TurnOnHeadset) ? resLabelBlack : resLabel;
            AttachPadsLabel.Style = (currentStep == Steps.AttachPads) ? resLabelBlack : resLabel;
            PutOnHeadsetLabel.Style = (currentStep == Steps.PutOnHeadset) ? resLabelBlack : resLabel;
            
            // Videos

            switch (currentStep)
            {
                case Steps.TurnOnHeadset:
                    await VideoView.ShowVideo(VideoView.TurnOnHeadsetVideo);
                    // This call is not awaited, so the step change finishes while the connection
                    // attempt continues. Its result comes back through DetectCurrentStep.
                    ConnectHeadset();
                    break;

                case Steps.AttachPads:
                    await VideoView.ShowVideo(VideoView.AttachPadsVideo);
                    // Electrode waiting begins only when the headset is connected.
                    await StartWaitingForElectrodes();
                    break;

                case Steps.PutOnHeadset:
                    await VideoView.ShowVideo(VideoView.PutOnHeadsetVideo);
                    await EnterWaitForUser();
                    break;

                case Steps.CameraAsMirror:
                    StartButton.IsEnabled = true;
                    await VideoView.ShowCameraMirror();
                    break;

                case Steps.Error:
                    await VideoView.ShowErrorMessage();
                    break;
            }
        }

        protected override async void OnStimulationStatusChanged(HeadsetStimulationStatus status)
        {
            // Every status change re-derives the step, so the checklist follows the headset's own
            // progress.
            await DetectCurrentStep();
        }

        private async void GuideMeLabel_Tapped(object sender, EventArgs e)
        {
            if (ParentContainer == null)
            {
                return;
            }

            // The connection attempt is cancelled before handing the same session to the
            // chat-style guide. This page is then removed from the container.
            connectionHelper?.CancelConnection();

            await ParentContainer.PresentSubPage(new PrepareHeadsetChatActivitySubPage
            {
                StimulationSession = this.StimulationSession
            },
            SubPageTransition.SlideHorizontal);

            ParentContainer?.RemoveSubPage(this);
        }

        private async void StartButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (StimulationSession != null)
                {
                    await StimulationSession.Start();
                }
            }
            catch (NoUserDetectedException ex)
            {
                // A missing user is reported to App Center and the page stays open. Other
                // exceptions are not caught here.
                Crashes.TrackError(ex);
            }
        }
	}
}
