/*
 * Runs one headset through a stimulation session on a debug page. On appearing, the page keeps the
 * screen on, attaches handlers to the shared headset's events and connects to the peripheral given
 * to the constructor. On disappearing, it ramps down a running stimulation, disconnects and
 * detaches the same handlers. After connecting it shows device details, reads the target current
 * and asks the headset to wait for electrodes. Status events then move it on: Fault returns to
 * waiting for electrodes, and ElectrodesDetected moves to waiting for the user.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Headset;
using ElraVo.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ElraVo.Pages.DebugPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationPage : BasePage
    {
        /// <summary>
        /// The headset comes from App.AppManager and outlives this page, so every handler attached
        /// in OnAppearing is detached in OnDisappearing; otherwise the headset's events would keep
        /// calling into a closed page.
        /// </summary>
        private readonly BaseHeadset headset = App.AppManager.Headset;
        private readonly BasePeripheral selectedDevice;

        public StimulationPage(BasePeripheral selectedDevice)
        {
            InitializeComponent();

            this.selectedDevice = selectedDevice;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Stays on for the page's lifetime and is reset to false as the last step of
            // OnDisappearing.
            DeviceDisplay.KeepScreenOn = true;

            headset.InitAdapter();
            headset.ResistanceChanged += Headset_ResistanceChanged;
            headset.Disconnected += Headset_Disconnected;
            headset.CurrentChanged += Headset_CurrentChanged;
            headset.BatteryLevelChanged += Headset_BatteryLevelChanged;
            headset.StimulationStatusChanged += Headset_StimulationStatusChanged;
            headset.OnError += Headset_OnError;

            // ConnectToDevice is async void, so OnAppearing returns before the connection
            // finishes; progress reaches the page through StatusLabel and the events attached
            // above.
            ConnectToDevice(selectedDevice);
        }

        /// <summary>
        /// Lets only one error alert be open at a time; errors that arrive while it is showing are
        /// dropped, not queued.
        /// </summary>
        bool isErrorShowing;
        private async void Headset_OnError(HeadsetErrorCode errorCode, string exceptionMessage)
        {
            if (isErrorShowing) return;
            isErrorShowing = true;

            await Alert.Show(this, "Headset error", $"Error code: {errorCode}, {exceptionMessage}", Lang.Alert_close, null);

            isErrorShowing = false;
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // While connected, a ramp-up or current hold is ramped down before disconnecting, and
            // the handlers are detached only after these awaits complete.
            if (headset.IsConnected)
            {
                if (headset.StimulationStatus == HeadsetStimulationStatus.CurrentHold || headset.StimulationStatus == HeadsetStimulationStatus.RampUp)
                {
                    await headset.RampDown();
                }
                await headset.Disconnect();
            }

            headset.ResistanceChanged -= Headset_ResistanceChanged;
            headset.Disconnected -= Headset_Disconnected;
            headset.CurrentChanged -= Headset_CurrentChanged;
            headset.BatteryLevelChanged -= Headset_BatteryLevelChanged;
            headset.StimulationStatusChanged -= Headset_StimulationStatusChanged;
            headset.OnError -= Headset_OnError;

            DeviceDisplay.KeepScreenOn = false;
        }

        private async void StartButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (headset.IsRampUpAllowed())
                {
                    // The max time is written before the ramp-up; a HeadsetException from either
                    // awaited call is shown as an alert.
                    await SetMaxStimulationTime();

                    await headset.RampUp(false);
                }
            }
            catch (HeadsetException exception)
            {
                await Alert.Show(this, Lang.App_Headset_error, exception.Message, Lang.Alert_close, null);
            }
        }

        /// <summary>
        /// Parses the entry and writes the value only if it is above zero; text that is not a
        /// number is ignored through the FormatException catch. In every case the value is then
        /// read back from the headset and shown. For example, typing "abc" or "0" leaves the device
        /// unchanged and refills the entry with its stored time.
        /// </summary>
        private async Task SetMaxStimulationTime()
        {
            float newMaxStimulationTime;
            try
            {
                newMaxStimulationTime = float.Parse(MaxStimulationTimeEntry.Text);
                if (newMaxStimulationTime > 0)
                {
                    await headset.SetMaxStimulationTime(newMaxStimulationTime);
                }
            }
            catch (FormatException) { }

            newMaxStimulationTime = await headset.GetMaxStimulationTime();

            MaxStimulationTimeEntry.Text = newMaxStimulationTime.ToString();
        }
        private async void PauseButton_Clicked(object sender, EventArgs e)
        {
            // Same check as OnDisappearing: ramp down only while ramping up or holding current.
            if (headset.StimulationStatus == HeadsetStimulationStatus.CurrentHold || headset.StimulationStatus == HeadsetStimulationStatus.RampUp)
            {
                await headset.RampDown();
            }
        }

        private async void ForceDisconnectButton_Clicked(object sender, EventArgs e)
        {
            await headset.ForceDisconnect(false);
        }

        private async void ForceDisconnectAndSleepButton_Clicked(object sender, EventArgs e)
        {
            await headset.ForceDisconnect(true);
        }

        private void Headset_BatteryLevelChanged(byte batteryLevel)
        {
            BatteryLabel.Text = $"Battery: {batteryLevel}%";
        }

        /// <summary>
        /// Target current read in ConnectToDevice; it stays 0 until a connection succeeds.
        /// </summary>
        private float maxCurrent;
        private void Headset_CurrentChanged(short reportedCurrent, short actualCurrent)
        {
            // maxCurrent is multiplied by 1,000,000 and rounded, so a setting of 0.002 shows as
            // 2000 beside the reading.
            ReportedCurrentLabel.Text = $"Reported Current: {reportedCurrent}/{Math.Round(maxCurrent * 1000000)}";
            ActualCurrentLabel.Text = $"Actual Current: {actualCurrent}/{Math.Round(maxCurrent * 1000000)}";
        }

        private void Headset_Disconnected()
        {
        }

        private void Headset_ResistanceChanged(int resistance)
        {
            ResistanceLabel.Text = $"Resistance: {resistance} Ohm";
        }

        private async void ConnectToDevice(BasePeripheral peripheral)
        {
            StatusLabel.Text = "Connecting...";
            if (await headset.Connect(peripheral))
            {
                StatusLabel.Text = "Connected...";
                // Scanning is stopped only after a successful connection.
                await headset.StopScanForPeripherals();

                ModelLabel.Text = "Model: " + headset.DeviceModelName;
                FirmwareRevisionLabel.Text = "Firmware: " + headset.DeviceFirmwareRevision;
                SerialNumberLabel.Text = "Serial number: " + headset.DeviceSerialNumber;
                // Preset to 1805; StartButton writes the entry's value to the headset before each
                // ramp-up.
                MaxStimulationTimeEntry.Text = 1805f.ToString();

                maxCurrent = await headset.ReadSetting(HeadsetSetting.TargetCurrent);

                // Starts the flow: once the headset reports ElectrodesDetected,
                // Headset_StimulationStatusChanged moves it on to waiting for the user.
                await EnterWaitForElectrodes();
            }
            else
            {
                StatusLabel.Text = "Failed to connect";
            }
        }

        /// <summary>
        /// The label shows every status, but transitions are issued only while connected, and only
        /// for Fault and ElectrodesDetected.
        /// </summary>
        public async void Headset_StimulationStatusChanged(HeadsetStimulationStatus status)
        {
            StatusLabel.Text = status.ToString();

            if (headset.IsConnected)
            {
                switch (status)
                {
                    case HeadsetStimulationStatus.Fault:
                        await EnterWaitForElectrodes();
                        break;

                    case HeadsetStimulationStatus.ElectrodesDetected:
                        await EnterWaitForUser();
                        break;
                }
            }

        }

        /// <summary>
        /// Both Enter helpers catch StimulationStatusException and show its message as an alert.
        /// They are awaited from ConnectToDevice, the status handler and the wait button.
        /// </summary>
        private async Task EnterWaitForElectrodes()
        {
            try
            {
                await headset.StartWaitingForElectrodes();
            }
            catch (StimulationStatusException e)
            {
                await Alert.Show(this, Lang.App_Headset_error, e.Message, Lang.Alert_close, null);
            }
        }

        private async Task EnterWaitForUser()
        {
            try
            {
                await headset.StartWaitingForUser();
            }
            catch (StimulationStatusException e)
            {
                await Alert.Show(this, Lang.App_Headset_error, e.Message, Lang.Alert_close, null);
            }
        }

        private async void DisconnectFromApp_Clicked(object sender, EventArgs e)
        {
            await headset.DisconnectWhenTakenOff();
        }

        private async void GotoIdleButton_Clicked(object sender, EventArgs e)
        {
            await headset.WriteStimulationStatus(HeadsetStimulationStatus.Idle);
        }

        private async void WaitForElectrodesButton_Clicked(object sender, EventArgs e)
        {
            // Acts only from Idle, so it does nothing in any other status; GotoIdleButton writes
            // Idle directly to get there.
            if (headset.StimulationStatus == HeadsetStimulationStatus.Idle)
            {
                await EnterWaitForElectrodes();
            }
        }
    }
}
