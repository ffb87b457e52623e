/*
 * Lets the user feel a short tingle from the headset by holding a button, and then either start or
 * resume a stimulation session or, in tingle-only mode, close the flow and disconnect. Each time
 * the page appears, it picks the label texts from OnlyTingle and from whether the session already
 * has elapsed time, then sets the buttons from the headset's ramp-up permission. Pressing the
 * tingle button ramps current up and releasing it ramps current down. Stimulation status changes
 * from the base class drive the ramp animation, the button states and dismissal on fault or
 * unknown status.
 */
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Headset
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TingleChatActivitySubPage : HeadsetChatActivitySubPage
    {
        public TingleChatActivitySubPage() : base()
        {
            InitializeComponent();

            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            ShowToolbarBackButton = true;

            AllowNativeBackButton = true;

            //Change to Specific Color
            TingleButton.NormalBackgroundColor = (Color)Application.Current.Resources["FlowYellowLightColor"];
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so the texts match the session's progress at the moment
            // the page is shown again.
            InitLabels();
        }

        private void InitLabels()
        {
            if (OnlyTingle)
            {
                DescriptionLabel.Text = Lang.StartStimulation_OnlyTingle_Description_text;
                StartButton.Text = Lang.StartStimulation_OnlyTingle_StartStimulationButton_title;
            }
            else
            {
                // A session with elapsed seconds counts as partly done. For example, 750 seconds
                // left shows 12 minutes, and 59 seconds left shows 0, because the cast truncates
                // toward zero.
                if (StimulationSession != null && StimulationSession.SecondsElapsed > 0)
                {
                    int minutesLeft = (int)(StimulationSession.SecondsLeft / 60);

                    ContinueStimulationDescriptionLabel1.Text = string.Format(Lang.ContinueStimulation_Description_text1, minutesLeft);
                    ContinueStimulationDescriptionLabel2.Text = Lang.ContinueStimulation_Description_text2;
                    DescriptionLabel.IsVisible = false;
                    ContinueStimulationDescriptionLabel1.IsVisible = true;
                    ContinueStimulationDescriptionLabel2.IsVisible = true;
                    StartButton.Text = Lang.StartStimulation_StartStimulationButton_title;
                }
                else
                {
                    DescriptionLabel.Text = Lang.StartStimulation_Description_text;
                    StartButton.Text = Lang.StartStimulation_StartStimulationButton_title;
                }
            }
            // Button state is read from the headset's current ramp-up permission, and it is read
            // again on every stimulation status change.
            UpdateStartAndTingleButtonState();
        }

        private async void StartButton_Clicked(object sender, EventArgs e)
        {
            // When a response callback is set, the headset's connection state is reported first. A
            // connected headset sends its serial number and battery level; otherwise the last
            // error is sent as an int code.
            if (RespondCallback != null)
            {
                ConnectHeadsetResponseValueModel v = new ConnectHeadsetResponseValueModel();
                if (Headset.IsConnected)
                {
                    v.Connected = true;
                    v.DeviceId = Headset.DeviceSerialNumber;
                    v.BatteryLevel = Headset.BatteryLevel;
                }
                else
                {
                    v.Connected = false;
                    v.ErrorCode = (int)Headset.LastError;
                }

                Respond(v);
            }

            // In tingle-only mode, one call dismisses both the preparation page and this page. The
            // headset is then disconnected, even when ParentContainer is null and only an error is
            // tracked.
            if (OnlyTingle)
            {
                if (ParentContainer != null)
                {
                    await ParentContainer.DismissPageTypes(new Type[] { typeof(PrepareHeadsetChatActivitySubPage), typeof(TingleChatActivitySubPage) }, SubPageTransition.SlideHorizontal);
                }
                else
                {
                    Crashes.TrackError(new NullReferenceException("ParentContainer was null"), new Dictionary<string, string>() { { "OnlyTingle", OnlyTingle.ToString() } });
                }

                Headset.Disconnect();
            }
            else
            {
                // Only NoUserDetectedException is caught here and reported as UnknownError; other
                // exception types are not handled in this method.
                try
                {
                    if (StimulationSession != null)
                    {
                        await StimulationSession.Start();
                    }
                }
                catch (NoUserDetectedException ex)
                {
                    Crashes.TrackError(ex);
                    await RespondWithHeadsetError(HeadsetErrorCode.UnknownError);
                }
            }
        }

        private async Task StartTingle()
        {
            // A press does nothing unless the headset currently allows ramp-up.
            if (Headset.IsRampUpAllowed())
            {
                try
                {
                    await Headset.RampUp(true);
                }
                catch (NoUserDetectedException ex)
                {
                    Crashes.TrackError(ex);
                    await RespondWithHeadsetError(HeadsetErrorCode.UnknownError);
                }
            }
        }

        private async Task StopTingle()
        {
            // The tingle button is disabled before the 200 ms pause and the ramp-down, so it
            // cannot be pressed again meanwhile. It is re-enabled through
            // UpdateStartAndTingleButtonState when the status changes.
            TingleButton.IsEnabled = false;
            await Task.Delay(200);
            await Headset.RampDown();
        }

        private async void TingleButton_Pressed(object sender, EventArgs e)
        {
            await StartTingle();
        }

        private async void TingleButton_Released(object sender, EventArgs e)
        {
            await StopTingle();
        }

        private void UpdateStartAndTingleButtonState()
        {
            StartButton.IsEnabled = Headset.IsRampUpAllowed();
            // The tingle button also stays enabled while a tingle is ramping up, even if ramp-up
            // is no longer allowed, so the button being held stays active.
            TingleButton.IsEnabled = Headset.IsRampUpAllowed() || (Headset.IsTingling && Headset.StimulationStatus == HeadsetStimulationStatus.RampUp);
        }

        protected override async void OnStimulationStatusChanged(HeadsetStimulationStatus status)
        {
            UpdateStartAndTingleButtonState();
            switch (status)
            {
                case HeadsetStimulationStatus.Idle:
                    await EnterWaitForElectrodes();
                    break;
                case HeadsetStimulationStatus.RampUp:
                    // The animation gets the ramp direction, the headset's remaining ramp time and
                    // its measured current ratio as a float. The RampDown case below passes the
                    // same values with the direction set to false.
                    await CurrentRampAnimation.StartAnimation(true, Headset.GetRampTimeLeft(), (float)Headset.GetMeasuredCurrentRatio());
                    break;
                case HeadsetStimulationStatus.RampDown:
                    await CurrentRampAnimation.StartAnimation(false, Headset.GetRampTimeLeft(), (float)Headset.GetMeasuredCurrentRatio());
                    break;
                case HeadsetStimulationStatus.ElectrodesDetected:
                    await EnterWaitForUser();
                    break;
                case HeadsetStimulationStatus.WaitForUser:
                    break;
                case HeadsetStimulationStatus.UserDetected:
                    break;
                case HeadsetStimulationStatus.QuickRampDown:
                    break;
                case HeadsetStimulationStatus.CurrentHold:
                    // Reaching current hold during a tingle ends the tingle with the same
                    // ramp-down that releasing the button uses.
                    if (Headset.IsTingling)
                    {
                        await StopTingle();
                    }
                    break;
                case HeadsetStimulationStatus.Fault:
                case HeadsetStimulationStatus.Unknown:
                    // Fault and Unknown dismiss both pages without a transition and then respond
                    // with the headset's last error. Nothing happens when ParentContainer is null.
                    if (ParentContainer != null)
                    {
                        await ParentContainer.DismissPageTypes(new Type[] { typeof(PrepareHeadsetChatActivitySubPage), typeof(TingleChatActivitySubPage) }, SubPageTransition.None);
                        await RespondWithHeadsetError(Headset.LastError);
                    }
                    break;
                case HeadsetStimulationStatus.WaitForElectrodes:
                    break;
            }
        }
    }
}
