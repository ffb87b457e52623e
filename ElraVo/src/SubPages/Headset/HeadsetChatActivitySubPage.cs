/*
 * Drives a paired headset from a chat sub-page. While the page is shown it listens to the shared
 * headset's disconnect and stimulation-status events; it subscribes on appearing and unsubscribes
 * on disappearing, so handlers stop after the page leaves. Subclasses supply the status handler
 * and use the helpers to do four things: put the headset into waiting states, request platform
 * permissions, start firmware recovery, or answer the chat with a failed-connect response and
 * dismiss. By default a disconnect becomes that error response.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.SubPages.Headset
{
    public abstract class HeadsetChatActivitySubPage : ChatActivitySubPages.BaseChatActivitySubPage
    {
        /// <summary>
        /// Looked up through the app manager on every access rather than stored, so each use sees
        /// the manager's current headset.
        /// </summary>
        protected BaseHeadset Headset => App.AppManager.Headset;

        public bool OnlyTingle { get; set; }

        public StimulationSessionController StimulationSession { get; set; }

        public override void OnAppeared()
        {
            base.OnAppeared();

            Headset.Disconnected += OnHeadsetDisconnected;
            Headset.StimulationStatusChanged += OnStimulationStatusChanged;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            Headset.Disconnected -= OnHeadsetDisconnected;
            Headset.StimulationStatusChanged -= OnStimulationStatusChanged;
        }

        /// <summary>
        /// Only the charger and stimulation-status exceptions are swallowed; any other failure
        /// reaches the awaiting caller.
        /// </summary>
        protected async Task EnterWaitForElectrodes()
        {
            try
            {
                await Headset.StartWaitingForElectrodes();
            }
            catch (ChargerConnectedException)
            {
                // ignored exception because status event is already handled
            }
            catch (StimulationStatusException)
            {
                // ignored exception because status event is already handled
            }
        }

        /// <summary>
        /// Same handling as EnterWaitForElectrodes, but it moves the headset into waiting for the
        /// user.
        /// </summary>
        protected async Task EnterWaitForUser()
        {
            try
            {
                await Headset.StartWaitingForUser();
            }
            catch (ChargerConnectedException)
            {
                // ignored exception because status event is already handled
            }
            catch (StimulationStatusException)
            {

            }
        }

        protected async Task RespondWithHeadsetError(HeadsetErrorCode errorCode)
        {
            // The connect response is sent only when a chat callback exists, but the page is
            // dismissed either way. The enum is sent as its integer value.
            if (RespondCallback != null)
            {
                var value = new ConnectHeadsetResponseValueModel
                {
                    Connected = false,
                    ErrorCode = (int)errorCode
                };
                Respond(value);
            }

            await Dismiss(Views.SubPageTransition.SlideHorizontal);
        }

        protected async Task HandleiOSNotificationPermissions()
        {
            var isiOS = Device.RuntimePlatform == "iOS";
            var askedBefore = App.AppManager.UserManager.CurrentUserSettings.HasAskedAboutStimulationNotifications;

            // The stored flag takes the grant result, so a denial leaves it false and the prompt
            // is offered again on the next call.
            if (isiOS && !askedBefore)
            {
                var granted = await App.AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_notfications_stimulation);
                App.AppManager.UserManager.CurrentUserSettings.HasAskedAboutStimulationNotifications = granted;
            }
        }

        protected async Task HandleAndroidLocationPermissions()
        {
            if (Device.RuntimePlatform == "Android")
            {
                var settingsDetector = DependencyService.Get<ISettingsDetector>();

                var status = await settingsDetector.CheckBlePermissionStatus();

                // A Denied status first gets an explanation, worded for location or Bluetooth
                // depending on which permission this device needs for BLE.
                if (status == PermissionStatus.Denied)
                {
                    if (settingsDetector.NeedLocationPermissionForBle())
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            Lang.Permission_required_alert_title, 
                            Lang.Permission_access_location, 
                            Lang.Alert_ok);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            Lang.Permission_required_alert_title, 
                            Lang.Permission_access_bluetooth, 
                            Lang.Alert_ok);
                    }
                }

                // Any status other than Granted triggers a request, including a Denied status that
                // was just explained. The method returns nothing, so callers cannot tell the
                // outcome.
                if (status != PermissionStatus.Granted)
                {
                    var newStatus = await DependencyService.Get<ISettingsDetector>().RequestBlePermission();
                    if (newStatus != PermissionStatus.Granted)
                    {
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

        /// <summary>
        /// Declared async void, so callers cannot await it, and exceptions other than
        /// ApiClientException are not caught here.
        /// </summary>
        protected async void AttemptRecoverHeadset()
        {
            try
            {
                var response = await App.AppManager.MainApiClient.GetRecoveryFirmware();

                // If the page has left its container while the request was running, it stops
                // without tracking or presenting anything.
                if (ParentContainer == null)
                {
                    return;
                }

                // A null firmware version is tracked as an empty string.
                App.AppManager.TrackingManager.TrackHeadsetFirmwareRecoveryStarted(response.FirmwareUpdate.Version ?? "");
                await ParentContainer.PresentSubPage(new FirmwareUpdateSubPage(response.FirmwareUpdate), Views.SubPageTransition.SlideHorizontal);
            }
            catch (ApiClientException ex)
            {
                // The error alert is awaited before the page is dismissed, so the user sees it
                // first.
                await Alert.ShowFromException(ex);
                await Dismiss(Views.SubPageTransition.SlideHorizontal);
            }
        }

        protected abstract void OnStimulationStatusChanged(HeadsetStimulationStatus status);

        /// <summary>
        /// Virtual, so subclasses can replace the default, which sends a Disconnected error
        /// response and dismisses the page.
        /// </summary>
        protected virtual async void OnHeadsetDisconnected()
        {
            await RespondWithHeadsetError(HeadsetErrorCode.Disconnected);
        }
    }
}
