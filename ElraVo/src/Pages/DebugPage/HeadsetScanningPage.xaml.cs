/*
 * Debug page that scans for Bluetooth headset peripherals and shows each one found as a button,
 * strongest signal first, which opens a stimulation page for that device. The constructor sets the
 * stimulation mode on the shared headset. OnAppearing starts the adapter, subscribes to discovery
 * events and begins scanning. OnDisappearing stops the scan, clears the list and the set, and
 * unsubscribes. Found peripherals build up in one set, and the whole button list is rebuilt from
 * that set on every discovery.
 */
using ElraVo.Headset;
using ElraVo.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.Pages.DebugPage
{
    public partial class HeadsetScanningPage : BasePage
    {

        /// <summary>
        /// Read once when the page is built, so the page keeps this headset even if
        /// App.AppManager.Headset changes later.
        /// </summary>
        private readonly BaseHeadset headset = App.AppManager.Headset;
        /// <summary>
        /// Holds the peripherals found since the last clear; it is emptied on refresh and when the
        /// page disappears.
        /// </summary>
        private HashSet<BasePeripheral> devices = new HashSet<BasePeripheral>();

        public HeadsetScanningPage(HeadsetStimulationModes stimulationMode = HeadsetStimulationModes.Active)
        {
            InitializeComponent();
            // The mode is set on the shared headset object, so it still applies after this page
            // closes.
            headset.SetStimulationMode(stimulationMode);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            DeviceDisplay.KeepScreenOn = true;

            headset.InitAdapter();
            // The handler is removed in OnDisappearing, so each appearance adds exactly one
            // subscription.
            headset.ConnectableDeviceDiscovered += Headset_ConnectableDeviceDiscovered;
            await StartScanning();
        }

        private async Task StartScanning()
        {
            if (headset.IsBluetoothAvailable())
            {
                // The permission check is not awaited, so the scan goes ahead before the user
                // answers any permission prompt or alert.
                _ = HandleAndroidLocationPermissions();

                // An open connection is closed first, then the code waits one second before the
                // scan starts.
                if (headset.IsConnected)
                {
                    StatusLabel.Text = "Disconnecting headset...";
                    await headset.Disconnect();
                    await Task.Delay(1000);
                }

                StatusLabel.Text = "Scanning...";
                await headset.ScanForPeripherals();
            }
            else
            {
                StatusLabel.Text = "Enable Bluetooth";
            }
        }


        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The scan is stopped before the list and set are cleared, and the handler is removed
            // last.
            await headset.StopScanForPeripherals();
            StatusLabel.Text = " ";
            DeviceList.Children.Clear();
            devices.Clear();
            headset.ConnectableDeviceDiscovered -= Headset_ConnectableDeviceDiscovered;
            DeviceDisplay.KeepScreenOn = false;

        }

        /// <summary>
        /// Runs the same steps as leaving and reopening the page: stop the scan, clear the list,
        /// wait 200 ms, then scan again.
        /// </summary>
        private async void RefreshButton_Clicked(object sender, EventArgs e)
        {
            StatusLabel.Text = " ";
            await headset.StopScanForPeripherals();
            DeviceList.Children.Clear();
            devices.Clear();
            await Task.Delay(200);
            await StartScanning();
        }

        private void Headset_ConnectableDeviceDiscovered(BasePeripheral peripheral)
        {
            devices.Add(peripheral);
            RefreshDeviceList();
        }

        private void RefreshDeviceList()
        {
            DeviceList.Children.Clear();
            // Sorting on negative RSSI puts the strongest signal first: -40 becomes 40 and -70
            // becomes 70, so -40 comes before -70.
            foreach (BasePeripheral device in devices.OrderBy(device => -device.Rssi))
            {
                Button deviceButton = new Button
                {
                    Text = device.Id + " (rssi: " + device.Rssi + ")",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                // The foreach variable is new for each pass, so each button opens its own
                // peripheral.
                deviceButton.Clicked += (object sender, EventArgs args) =>
                {
                    Navigation.PushAsync(new StimulationPage(device));
                };
                DeviceList.Children.Add(deviceButton);
            }
        }

        private async Task HandleAndroidLocationPermissions()
        {
            // Other platforms skip the permission check.
            if (Device.RuntimePlatform == Device.Android)
            {
                var settingsDetector = DependencyService.Get<ISettingsDetector>();
                var blePermissionStatus = await settingsDetector.CheckBlePermissionStatus();

                if (blePermissionStatus != PermissionStatus.Granted)
                {
                    var blePermissionRequest = await DependencyService.Get<ISettingsDetector>().RequestBlePermission();
                    if (blePermissionRequest != PermissionStatus.Granted)
                    {
                        // The alert text depends on whether this device needs location permission
                        // for BLE.
                        if (settingsDetector.NeedLocationPermissionForBle())
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                Lang.Permission_required_alert_title,
                                Lang.Permission_access_location_denied,
                                Lang.Alert_ok);

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                Lang.Permission_required_alert_title,
                                Lang.Permission_access_bluetooth_denied,
                                Lang.Alert_ok);
                        }
                    }
                }
            }
        }
    }
}
