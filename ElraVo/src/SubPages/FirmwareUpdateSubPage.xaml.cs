/*
 * Walks the user through a headset firmware update: the user can postpone it or start it, and
 * starting downloads the package, switches the headset into DFU mode and hands the file to the
 * returned DFU device. That device's progress, error and done callbacks then drive the progress
 * bar and the failure or success view. The DFU device, the in-progress flag and the cancel timer
 * are shared between the update click, the callbacks and the two result views. The headset error
 * event is subscribed in the constructor and unsubscribed in OnRemoved.
 */
using System;

using Acr.UserDialogs;

using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Headset;
using ElraVo.Models;
using ElraVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareUpdateSubPage : BaseSubPage
    {
        /// <summary>
        /// Supplies the heading, the description and the version used for the download and for
        /// every tracking call.
        /// </summary>
        readonly FirmwareUpdateModel firmwareUpdateModel;
        /// <summary>
        /// Stays null until UpdateButton_Clicked has entered DFU mode, so the cancel handler uses a
        /// null-conditional call.
        /// </summary>
        IDfuDevice dfuDevice;
        /// <summary>
        /// Read in the constructor, before any update runs, so every tracking event reports the
        /// revision the headset had before installing.
        /// </summary>
        readonly string fromRevision;
        /// <summary>
        /// In milliseconds: the cancel button appears 60 seconds after installation starts.
        /// </summary>
        const int CANCEL_BUTTON_TIMEOUT = 60000;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed off the UI thread unless given a synchronizing
        /// object, which is why its handler marshals to the main thread.
        /// </summary>
        System.Timers.Timer cancelTimer;
        /// <summary>
        /// Set only once installation has started, and cleared by either result view; OnAppeared
        /// uses it so the page is not closed while the headset is off the normal connection during
        /// DFU.
        /// </summary>
        bool isUpdateInProgress = false;

        public FirmwareUpdateSubPage(FirmwareUpdateModel firmwareUpdateModel)
        {
            InitializeComponent();

            this.firmwareUpdateModel = firmwareUpdateModel;
            this.fromRevision = App.AppManager.Headset.DeviceFirmwareRevision;

            UseBottomSafeAreaiOS = true;

            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            ShowToolbarBackButton = false;
            // With every back route disabled, the page closes only through its own buttons or the
            // headset error handler.
            AllowNativeBackButton = false;
            
            Title = Lang.PrepareHeadset_Title;

            SubheadingLabel.Text = firmwareUpdateModel.Title;
            DescriptionLabel.Text = firmwareUpdateModel.Description;

            cancelTimer = new System.Timers.Timer(CANCEL_BUTTON_TIMEOUT);
            cancelTimer.Elapsed += CancelTimer_Elapsed;

            // Each page instance, including the one TryAgain creates, subscribes its own handler
            // here.
            App.AppManager.Headset.OnError += Headset_OnError;

            // If we're already in DFU mode, we can’t disconnect. But we don’t need to anyway, since the update has already been started
            if (App.AppManager.Headset.IsInDfuMode)
            {
                // A headset already in DFU mode cannot simply be released, so postponing is not
                // offered.
                LaterButton.IsVisible = false;
            }
        }

        public async override void OnAppeared()
        {
            base.OnAppeared();

            // We can get in a situation where the headset has disconnected, but the app still has this page visible
            // in that case, we can attempt to close the page. But we have to compensate for the page already having disconnected
            // from the headset while the firmware update is in progress
            if (!App.AppManager.Headset.IsConnected && !App.AppManager.Headset.IsInDfuMode && !isUpdateInProgress && ParentContainer != null)
            {
                // Close page & return to previous screen
                await ParentContainer.DismissCurrentSubPage();
            }
        }

        async void LaterButton_Clicked(object sender, EventArgs e)
        {
            // Disconnect from headset
            if (App.AppManager.Headset.IsInDfuMode)
            {
                // The connection is dropped before leaving DFU mode.
                await App.AppManager.Headset.Disconnect();
                App.AppManager.Headset.ExitDfuMode();
            }

            if (ParentContainer == null)
                return;

            // Close page & return to previous screen
            await ParentContainer.DismissCurrentSubPage();
        }

        async void UpdateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ParentContainer == null)
                    return;

                // Check battery level
                if (!App.AppManager.Headset.IsInDfuMode && App.AppManager.Headset.IsBatteryLow())
                {
                    // The battery check is skipped in DFU mode because the update was already
                    // under way there.
                    await UserDialogs.Instance.AlertAsync(Lang.FirmwareUpdate_BatteryLow, Lang.App_low_battery, Lang.Alert_close, null);

                    if (ParentContainer == null)
                        return;

                    // Close page & return to previous screen
                    await ParentContainer.DismissCurrentSubPage();
                    return;
                }

                ProgressLabel.Text = Lang.FirmwareUpdate_PreparingUpdate;
                Spinner.IsVisible = true;

                // Version falls back to an empty string so tracking never receives null.
                App.AppManager.TrackingManager.TrackHeadsetFirmwareUpdateStarted(App.AppManager.Headset.DeviceSerialNumber, fromRevision, firmwareUpdateModel.Version ?? "");

                LaterButton.IsVisible = false;
                UpdateButton.IsVisible = false;

                // The user will have the option to navigate back from these types of pages. The firmware update will not be aborted in that case
                await ParentContainer.DismissPageTypes(new[] { typeof(SubPages.Headset.PrepareHeadsetSimpleSubPage), typeof(SubPages.Headset.PrepareHeadsetChatActivitySubPage) }, SubPageTransition.None);

                // Download the firmware
                FirmwareDownloader firmwareDownloader = new FirmwareDownloader(App.AppManager.MainApiClient.AuthToken ?? "");
                // A fixed file name in the cache directory, so each download replaces the previous
                // package.
                string localFirmwareFilename = System.IO.Path.Combine(FileSystem.CacheDirectory, "FlowFirmwareUpdate.zip");

                // The package is fully downloaded before DFU mode is entered.
                await firmwareDownloader.DownloadFirmware(firmwareUpdateModel, localFirmwareFilename);
                
                // Enter DFU mode & install firmware
                // The headset & app may already be in DFU mode if the update was interrupted
                dfuDevice = await App.AppManager.Headset.EnterDfuMode();

                // Handlers are attached before StartInstallation so that early callbacks are not
                // missed.
                dfuDevice.Progress += DfuDevice_Progress;
                dfuDevice.Error += DfuDevice_Error;
                dfuDevice.Done += DfuDevice_Done;

                dfuDevice.StartInstallation(localFirmwareFilename);

                ProgressLabel.Text = Lang.FirmwareUpdate_PerformingUpdate;
                Spinner.IsVisible = false;
                ProgressBar.IsVisible = true;

                // If any earlier step throws, the timer never starts and the flag stays false.
                cancelTimer.Start();
                isUpdateInProgress = true;
            }
            catch (Exception ex)
            {
                // The catch covers the download, entering DFU mode and starting installation
                // alike.
                TrackFirmwareUpdateFailed(ex.Message);
                
                Spinner.IsVisible = false;
                
                await Alert.ShowFromException(ex);
                ShowFailureView();
            }
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            CancelButton.IsActivityIndicatorVisible = true;

            // This only requests the abort and records the failure; the view is left as it is and
            // the indicator stays visible.
            dfuDevice?.AbortInstallation();
            
            TrackFirmwareUpdateFailed("Abort button pressed");
        }

        async void ContinueButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;

            // Close page & trigger stimulation
            await ParentContainer.DismissCurrentSubPage();
            App.AppManager.NotifyStimulationButtonClicked();
        }

        async void TryAgainButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;

            // Close page & open a new one
            var container = ParentContainer;
            // The container is kept in a local so the replacement page is presented in the same
            // container that held this one.
            await container.DismissCurrentSubPage();
            // The new page reuses the same model, and its constructor hides the Later button if
            // the headset is still in DFU mode.
            await container.PresentSubPage(new FirmwareUpdateSubPage(firmwareUpdateModel));
        }

        private void DfuDevice_Progress(double progress)
        {
            // Xamarin's ProgressBar expects a value from 0 to 1, and the callback value is
            // assigned as is.
            ProgressBar.Progress = progress;
        }

        private async void DfuDevice_Error(long errorCode, string message)
        {
            // For example, code 5 with message "timeout" is tracked as "Firmware update failed
            // with error code: 5 and message: timeout".
            string errorMessage = $"Firmware update failed with error code: {errorCode} and message: {message}";
            TrackFirmwareUpdateFailed(errorMessage);
            
            await Alert.UnexpectedError();
            ShowFailureView();
        }

        private void DfuDevice_Done(bool success)
        {
            if (success)
            {
                // DFU mode is left only on success; after a failure the headset stays in it, so
                // Try again can resume.
                App.AppManager.Headset.ExitDfuMode();
                App.AppManager.TrackingManager.TrackHeadsetFirmwareUpdated(App.AppManager.Headset.DeviceSerialNumber, fromRevision, firmwareUpdateModel.Version ?? "");
                App.AppManager.StimulationEventsManager.StoreFirmwareUpdatedEvent(fromRevision, firmwareUpdateModel.Version ?? "");

                ShowSuccessView();
            }
            else
            {
                ShowFailureView();
            }
        }

        void CancelTimer_Elapsed(object sender, EventArgs e)
        {
            // Stopping the timer makes the button appear once rather than on every interval.
            Device.BeginInvokeOnMainThread(() =>
            {
                cancelTimer.Stop();
                CancelButton.IsVisible = true;
            });
        }

        void ShowFailureView()
        {
            // Both result views stop the timer and clear the flag before switching which view is
            // visible.
            cancelTimer.Stop();
            isUpdateInProgress = false;
            StartView.IsVisible = false;
            SuccessView.IsVisible = false;
            FailureView.IsVisible = true;
        }

        void ShowSuccessView()
        {
            cancelTimer.Stop();
            isUpdateInProgress = false;
            StartView.IsVisible = false;
            SuccessView.IsVisible = true;
            FailureView.IsVisible = false;
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            // This undoes the constructor's subscription so a removed page no longer reacts to
            // headset errors.
            App.AppManager.Headset.OnError -= Headset_OnError;
        }

        async void Headset_OnError(HeadsetErrorCode error, string message)
        {
            // Any error code closes the page, and the message is ignored.
            if (ParentContainer == null)
                return;

            // If the headset has disconnected, close this page
            await ParentContainer.DismissCurrentSubPage();
        }

        void TrackFirmwareUpdateFailed(string errorMessage)
        {
            // All failure paths, including the cancel button, report through this single tracking
            // call.
            App.AppManager.TrackingManager.TrackHeadsetFirmwareUpdateFailed(App.AppManager.Headset.DeviceSerialNumber, fromRevision, firmwareUpdateModel.Version ?? "", errorMessage);
        }
    }
}
