using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ElraVo.Api;
using ElraVo.Localization;
using ElraVo.SubPages;
using ElraVo.SubPages.Licensing;
using ElraVo.Utils;
using ElraVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.Headset;

/// <summary>
/// Waits for Bluetooth and permissions, scans until a connectable headset is found, connects, then
/// optionally starts a stimulation session with the server. Each instance owns one-shot
/// completions, so a new helper is needed per connection attempt.
/// </summary>
public class HeadsetConnectionHelper : IDisposable
{
    public delegate void ConnectionStateChangedEventHandler(HeadsetConnectionState newState, string message);
    
    public enum HeadsetConnectionState
    {
        Scanning,
        ScanningError,
        Connecting,
        Initializing,
        Done
    }

    public event ConnectionStateChangedEventHandler? ConnectionStateChanged;

    public const int VERIFYING_ACTIVATION_CODE_MIN_TIME = 2000;
    public const int YOURE_ALL_SET_MIN_TIME = 2000;

    private BaseHeadset headset => App.AppManager.Headset;
    
    /// <summary>
    /// Captured once at construction; a session started later is not seen by this helper.
    /// </summary>
    private readonly StimulationSessionController? stimulationSession = App.AppManager.CurrentStimulationSession;

    private Timer? checkBluetoothTimer;
    /// <summary>
    /// A TaskCompletionSource completes only once, so after a cancel or success this helper cannot
    /// wait for Bluetooth again.
    /// </summary>
    private readonly TaskCompletionSource<bool> bluetoothWaitingCompletion = new ();

    private Timer? headsetScanningTimer;
    private readonly TaskCompletionSource<bool> headsetScanningCompletion = new ();

    private readonly SubPageContainer subPageContainer;

    public bool IsUnexpectedError { get; private set; }
    public bool WasLicenseActivatedNow { get; private set; }

    public HeadsetConnectionHelper(SubPageContainer subPageContainer)
    {
        this.subPageContainer = subPageContainer;
        
        // Subscribed for the helper's lifetime; Dispose must run or the shared headset keeps this
        // helper alive and keeps calling it.
        headset.ConnectableDeviceDiscovered += Headset_ConnectableDeviceDiscovered;
    }

    public void Dispose()
    {
        headset.ConnectableDeviceDiscovered -= Headset_ConnectableDeviceDiscovered;
    }
    
    /// <summary>
    /// Try to connect to headset. Returns false if something wrong happens, e.g. license issue.
    /// </summary>
    public async Task<bool> ConnectAndInitHeadset()
    {
        var headsetConnected = await ConnectHeadsetInternal();
        if (!headsetConnected) {
            return false;
        }
        
        // Only reached when connected; Done is always raised afterwards, even when initialisation
        // fails.
        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Initializing, Lang.ConnectHeadset_ConnectingHeadset);

        var initRes = await InitStimulation();
        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Done, "");

        return initRes;
    }
    
    /// <summary>
    /// Try to connect to headset. Returns false if something wrong happens.
    /// </summary>
    public async Task<bool> ConnectHeadset()
    {
        var headsetConnected = await ConnectHeadsetInternal();
        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Done, "");
        return headsetConnected;
    }
    
    /// <summary>
    /// Attempt to interrupt connecting to headset. The connection attempt will return false.
    /// </summary>
    public async Task CancelConnection()
    {
        // Stopping the timer first keeps it from completing the wait with true after it has been
        // cancelled.
        checkBluetoothTimer?.Stop();
        // TrySetResult is used because the timer or a discovery may already have completed the
        // task; a second result would otherwise throw.
        bluetoothWaitingCompletion.TrySetResult(false); 
        
        await headset.StopScanForPeripherals();
        headsetScanningTimer?.Stop();
        headsetScanningCompletion.TrySetResult(false);
    }

    private async Task<bool> ConnectHeadsetInternal()
    {
        // Flags are reset per attempt so callers read only the outcome of this call.
        IsUnexpectedError = false;
        WasLicenseActivatedNow = false;

        // An existing connection skips Bluetooth checks and scanning entirely.
        if (headset.IsConnected) {
            return true;
        }

        if (!await IsBluetoothScanningAllowed()) {
            // Returns once the polling timer is started; the real wait is on the completion below.
            await StartBluetoothWaitingLoop();
            
            // Grab the completion task as local variable to avoid race condition with a fast dispose of the value while
            // the below await is running. This is ok because the task is cached already inside the async method.
            var bluetoothWaiting = bluetoothWaitingCompletion.Task;
            if (!await bluetoothWaiting) {
                ConnectionStateChanged?.Invoke(HeadsetConnectionState.Done, "");
                return false;
            }
        }
        
        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Scanning, Lang.ConnectHeadset_ScanningHeadset);
        // Discovery is reported through Headset_ConnectableDeviceDiscovered, which completes the
        // scanning task.
        StartHeadsetScanningLoop();
        
        // Grab the completion task as local variable to avoid race condition with a fast dispose of the value while
        // the below await is running. This is ok because the task is cached already inside the async method.
        var scanning = headsetScanningCompletion.Task;
        var result = await scanning;
        // False comes from a cancel or from a headset found in DFU mode, where recovery has
        // already been started.
        if (!result) {
            ConnectionStateChanged?.Invoke(HeadsetConnectionState.Done, "");
            return false;
        }

        return true;
    }

    private async Task<bool> IsBluetoothScanningAllowed()
    {
        if (!headset.IsBluetoothAvailable()) {
            ConnectionStateChanged?.Invoke(HeadsetConnectionState.ScanningError, Lang.ConnectHeadset_EnableBluetooth);
            return false;
        }
        
        // Only Android needs the extra BLE permission check; other platforms pass once Bluetooth
        // is available.
        if (Device.RuntimePlatform == Device.Android) {
            var settingsDetector = DependencyService.Get<ISettingsDetector>();
            var blePermissionStatus = await settingsDetector.CheckBlePermissionStatus();
            if (blePermissionStatus != PermissionStatus.Granted) {
                ConnectionStateChanged?.Invoke(HeadsetConnectionState.ScanningError, settingsDetector.GetLocationDeniedMessage());
                return false;
            }
        }

        return true;
    }

    private async Task StartBluetoothWaitingLoop()
    {
        // Polls every 2000 ms, reusing the activation-code constant as the interval, and reports
        // the scanning error on each failed check.
        checkBluetoothTimer = new Timer(async (_, _) => {
            if (await IsBluetoothScanningAllowed()) {
                checkBluetoothTimer?.Stop();
                bluetoothWaitingCompletion.TrySetResult(true);
            }
        }, VERIFYING_ACTIVATION_CODE_MIN_TIME);
        await checkBluetoothTimer.Start();
    }

    private void StartHeadsetScanningLoop()
    {
        // Rescans every ScanTimeout ms until connected, so an expired scan is restarted without
        // user action.
        headsetScanningTimer = new Timer((_, _) => {
            if (!headset.IsConnected) {
                headset.ScanForPeripherals();
            }
            else {
                headsetScanningTimer?.Stop();
            }
        }, headset.ScanTimeout);
        
        // Scans immediately instead of waiting for the first timer tick.
        headset.ScanForPeripherals();
        headsetScanningTimer.Start();
    }

    private async Task StopHeadsetScanningLoop()
    {
        await headset.StopScanForPeripherals();

        headsetScanningTimer?.Stop();
    }

    /// <summary>
    /// async void because it is an event handler; exceptions from Connect are not observed by the
    /// caller.
    /// </summary>
    private async void Headset_ConnectableDeviceDiscovered(BasePeripheral peripheral)
    {
        // Scanning stops before connecting so further discoveries do not start parallel connection
        // attempts.
        await StopHeadsetScanningLoop();
        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Connecting, Lang.ConnectHeadset_ConnectingHeadset);

        if (await headset.Connect(peripheral)) {
            headsetScanningCompletion.TrySetResult(true);
        }
        else if (headset.IsInDfuMode) {
            // Headset is in DFU mode, therefore trigger a recovery update.
            // Cancel the existing connection attempt, then start a new update.
            headsetScanningCompletion.TrySetResult(false);
            // Fire-and-forget; errors are caught inside and reported through IsUnexpectedError and
            // an alert.
            AttemptRecoverHeadset();
        }
        else {
            // Couldn't connect, keep trying
            ConnectionStateChanged?.Invoke(HeadsetConnectionState.Scanning, Lang.ConnectHeadset_ScanningHeadset);
            // Restarts both the scan and its timer, since StopHeadsetScanningLoop stopped them.
            StartHeadsetScanningLoop();
        }
    }

    /// <summary>
    /// Attempt to recover the headset because it's stuck in DFU mode. Shows the SubPage directly instead of having the
    /// user go through the update page.
    /// </summary>
    private async void AttemptRecoverHeadset()
    {
        try {
            var recoveryResponse = await App.AppManager.MainApiClient.GetRecoveryFirmware();

            // An empty string is tracked when the server sends no version.
            App.AppManager.TrackingManager.TrackHeadsetFirmwareRecoveryStarted(recoveryResponse.FirmwareUpdate.Version ?? "");
            await subPageContainer.PresentSubPage(new FirmwareUpdateSubPage(recoveryResponse.FirmwareUpdate),
                SubPageTransition.SlideHorizontal);
        }
        catch (ApiClientException e) {
            IsUnexpectedError = true;
            await Alert.ShowFromException(e);
        }
    }

    private async Task<bool> InitStimulation()
    {
        try {
            // First communicate with API to start session and get any marching orders
            var initStimulationRes = await App.AppManager.MainApiClient.InitStimulation(
                headset.DeviceSerialNumber,
                headset.DeviceFirmwareRevision,
                TimeZoneInfo.Local.DisplayName,
                App.AppManager.AppInstance?.Platform ?? "",
                App.AppManager.AppInstance?.AppId ?? "",
                App.AppManager.AppInstance?.AppVersion ?? "",
                headset.Model.ModelName,
                stimulationSession?.IsInClinicSession ?? false);

            // A mode of "none" means the server refuses stimulation; the headset mode is left
            // untouched.
            if (initStimulationRes.StimulationParameters?.Mode == "none") {
                // Disabled by the Server
                IsUnexpectedError = true;

                await UserDialogs.Instance.AlertAsync(
                    Lang.CantStimulate_UserDisabled, 
                    Lang.Toolbar_CantStimulateScheduledStimulation_Title, 
                    Lang.Alert_ok);

                return false;
            }
            else {
                // Send mode to headset
                await headset.SetStimulationMode(initStimulationRes.StimulationParameters?.GetHeadsetStimulationMode() ?? HeadsetStimulationModes.Active);
                
                // This shows a pain rating subpage if the API requests it
                if (stimulationSession != null) {
                    stimulationSession.ShouldAskPainRating = initStimulationRes.StimulationParameters?.ShouldAskForPainRating == true;
                }
            }
            
            // After getting a license the server can request us to update our firmware
            if (initStimulationRes.FirmwareUpdate != null) {
                await subPageContainer.PresentSubPage(
                    new FirmwareUpdateSubPage(initStimulationRes.FirmwareUpdate),
                    SubPageTransition.SlideHorizontal);
            }

            if (initStimulationRes.License != null) {
                WasLicenseActivatedNow = initStimulationRes.License.ActivatedNow;
            }

            return true;
        }
        catch (ApiClientException e) {
            // Licence errors handled by showing a page return false without an alert or the
            // unexpected-error flag.
            if (!await AttemptHandleLicenseErrors(e)) {
                IsUnexpectedError = true;
                await Alert.ShowFromException(e);
                return false;
            }
        }
        // Reached only when a licence error was handled; the session did not start.
        return false;
    }

    private async Task<bool> AttemptHandleLicenseErrors(ApiClientException ex)
    {
        if (ex is StimulationBlockedException exception) {
            switch (exception.ErrorMeta?.BlockType) {
                case "no-license":
                    await ActivateHeadsetSubPage.ShowIfNotAlreadyShown(subPageContainer);
                    return true;
                case "license-expired":
                    var url = exception.ErrorMeta?.FixUrl;
                    // With a fix URL the user is sent to the paused page; without one, to the
                    // expired page.
                    if (url.HasValue()) {
                        await subPageContainer.PresentSubPage(
                            new SubscriptionPausedSubPage(url),
                            SubPageTransition.SlideHorizontal);
                    }
                    else {
                        await subPageContainer.PresentSubPage(
                            new SubscriptionExpiredSubPage(),
                            SubPageTransition.SlideHorizontal);
                    }
                    return true;
            }
        }

        return false;
    }
}
