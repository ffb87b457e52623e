/*
 * A debug page that connects to a headset over Bluetooth, asks the backend whether newer firmware
 * exists, and installs either that firmware or a user-picked local file through a DFU device.
 * OnAppearing attaches headset event handlers and starts a scan. Discovery either connects and
 * checks for an update, or, for a headset already in DFU mode, keeps its DFU device and enables
 * local update. Both update buttons put the image in one cache file and hand it to
 * StartInstallation, which listens for progress, error and done events. When installation ends,
 * the page leaves DFU mode, waits five seconds and scans again.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Managers;
using ElraVo.Models;
using ElraVo.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Pages.DebugPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirmwareUpdatePage
	{
		/// <summary>
		/// App-wide objects read once, when the page is constructed.
		/// </summary>
		private readonly BaseHeadset headset = App.AppManager.Headset;
		private readonly MainApiClient apiClient = App.AppManager.MainApiClient;
		private readonly AppInstanceModel appInstance = App.AppManager.AppInstance;
		private readonly SegmentManager trackingManager = App.AppManager.TrackingManager;

		/// <summary>
		/// Set on discovery of a DFU-mode device or by EnterDfuMode, and cleared in DfuDevice_Done.
		/// </summary>
		private IDfuDevice dfuDevice = null;
		private readonly FirmwareDownloader firmwareDownloader;
		/// <summary>
		/// Null when the backend reports no update or the check failed; PerformUpdateButton is
		/// enabled only after a non-null result.
		/// </summary>
		private FirmwareUpdateModel firmwareUpdateModel = null;
		/// <summary>
		/// One fixed path shared by both update paths; each download or copy overwrites it.
		/// </summary>
		private readonly string tempFirmwareFilename;
		/// <summary>
		/// True between OnAppearing and OnDisappearing; alerts and the reconnect wait check it so
		/// they stop once the page is gone.
		/// </summary>
		private bool isPageVisible;

		/// <summary>
		/// Revisions before and after the update, sent to tracking on success; a local file sets
		/// toRevision to "unknown".
		/// </summary>
		private string fromRevision = "";
		private string toRevision = "";

		public FirmwareUpdatePage()
		{
			InitializeComponent ();
			
			// Both buttons stay off until discovery finds a connectable headset or a DFU device.
			PerformUpdateButton.IsEnabled = false;
			PerformLocalUpdateButton.IsEnabled = false;

			tempFirmwareFilename = Path.Combine(FileSystem.CacheDirectory, "fw.zip");

			// An empty token is passed when the client has none.
			firmwareDownloader = new FirmwareDownloader(apiClient.AuthToken ?? "");
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			isPageVisible = true;
			// Kept on while the page is shown and reset in OnDisappearing.
			DeviceDisplay.KeepScreenOn = true;
			
			headset.InitAdapter();
			
			headset.ConnectableDeviceDiscovered += Headset_ConnectableDeviceDiscovered;
			headset.Disconnected += Headset_Disconnected;
			headset.OnError += Headset_OnError;

			// A denied permission only shows an alert; the scan still runs afterwards.
			await HandleAndroidLocationPermissions();
			await ScanForHeadset();
		}

		private async Task ScanForHeadset()
		{
			HeadsetStatusLabel.Text = "Headset status: Scanning...";
			CurrentFirmwareLabel.Text = "-";
			AvailableFirmwareLabel.Text = "-";

			// A connected headset is dropped and given a second before scanning, so it can be
			// discovered again and pass through Headset_ConnectableDeviceDiscovered.
			if (headset.IsConnected)
			{
				HeadsetStatusLabel.Text = "Headset status: Reconnecting...";
				await headset.Disconnect();
				await Task.Delay(1000);
			}
			
			await headset.ScanForPeripherals();
		}

		protected override async void OnDisappearing()
		{
			base.OnDisappearing();
			
			isPageVisible = false;

			// DFU mode is left and the headset disconnected before handlers are detached;
			// detaching keeps the next OnAppearing from attaching a second copy.
			headset.ExitDfuMode();
			
			await headset.StopScanForPeripherals();
			if (headset.IsConnected) await headset.Disconnect();
			
			headset.ConnectableDeviceDiscovered -= Headset_ConnectableDeviceDiscovered;
			headset.Disconnected -= Headset_Disconnected;
			headset.OnError -= Headset_OnError;
			
			DeviceDisplay.KeepScreenOn = false;
		}

		private async void Headset_ConnectableDeviceDiscovered(BasePeripheral peripheral)
		{
			// A failed Connect falls through to the DFU check: a headset already in DFU mode is
			// not connected normally but offers a DFU device, usable only for local update.
			if (await headset.Connect(peripheral))
			{
				HeadsetStatusLabel.Text = "Headset status: Connected";
				await headset.StopScanForPeripherals();

				CurrentFirmwareLabel.Text = "Current FW: " + headset.DeviceFirmwareRevision;

				fromRevision = headset.DeviceFirmwareRevision;

				await CheckForUpdate();
			}
			else if (headset.IsInDfuMode)
			{
				HeadsetStatusLabel.Text = "Headset status: DFU device connected";
				await headset.StopScanForPeripherals();
				
				dfuDevice = headset.GetDfuDevice();
				
				PerformLocalUpdateButton.IsEnabled = true;
			}
			else
			{
				HeadsetStatusLabel.Text = "Headset status: Failed to connect";
			}
			
			// Reset after every discovery outcome, clearing the previous update's status and
			// progress.
			UpdateStatusLabel.Text = "-";
			UpdateProgress.Progress = 0;
		}
		
		private async Task CheckForUpdate()
		{
			AvailableFirmwareLabel.Text = "Checking for update...";
			
			firmwareUpdateModel = await GetFirmwareInfoFromBackend();
			// Local update is enabled whatever the backend answers, even when the check failed.
			PerformLocalUpdateButton.IsEnabled = true;
			
			if (firmwareUpdateModel == null)
			{
				AvailableFirmwareLabel.Text = "No update available";
			}
			else
			{
				AvailableFirmwareLabel.Text = "Available FW: " + firmwareUpdateModel.Version + " (" + firmwareUpdateModel.VersionName + ")";

				PerformUpdateButton.IsEnabled = true;
			}
		}

		private void Headset_Disconnected()
		{
			HeadsetStatusLabel.Text = "Headset status: Disconnected";
			CurrentFirmwareLabel.Text = "-";
			PerformUpdateButton.IsEnabled = false;
		}

		private async void Headset_OnError(HeadsetErrorCode errorCode, string exceptionMessage)
		{
			await AlertIfVisible(this, "Headset error", $"Error code: {errorCode}, {exceptionMessage}",
			   Lang.Alert_close);
		}

		private async void PerformUpdateButton_Clicked(object sender, EventArgs e)
		{
			try
			{
				UpdateStatusLabel.Text = "Downloading FW from backend...";
				// Uses the model from the last check; the button is only enabled when that model
				// is non-null.
				await firmwareDownloader.DownloadFirmware(firmwareUpdateModel, tempFirmwareFilename);
				
				UpdateStatusLabel.Text = "Entering DFU mode...";
				dfuDevice = await headset.EnterDfuMode();

				// Any exception in download or DFU entry jumps to the catch, leaving toRevision
				// unchanged.
				StartInstallation(tempFirmwareFilename);

				toRevision = firmwareUpdateModel?.Version ?? "";
			}
			catch (Exception ex)
			{
				UpdateStatusLabel.Text = "Update failed.";
				await AlertIfVisible(this, "Error", ex.Message, "OK");
			}
		}
		
		private async void PerformLocalUpdateButton_Clicked(object sender, EventArgs e)
		{
			try
			{
				await HandleAndroidStoragePermissions();
				
				var localFilename = await SelectLocalFile();
				// An empty path means the picker was cancelled; nothing else happens.
				if (!localFilename.HasValue()) return;
				
				await CopyFile(localFilename, tempFirmwareFilename);

				// A DFU-mode headset found on discovery has already set dfuDevice, so this is
				// skipped; otherwise, for example right after a finished update while the page
				// rescans, the loop polls every 100 ms until the headset connects or the page is
				// left.
				if (dfuDevice == null)
				{
					while (!headset.IsConnected && isPageVisible)
					{
						UpdateStatusLabel.Text = "Waiting for headset to reconnect...";
						await Task.Delay(100);
					}
					if (!isPageVisible) return;
					
					UpdateStatusLabel.Text = "Entering DFU mode...";
					dfuDevice = await headset.EnterDfuMode();
				}
				
				StartInstallation(tempFirmwareFilename);
				
				toRevision = "unknown";
			}
			catch (Exception ex)
			{
				UpdateStatusLabel.Text = "Update failed.";
				await AlertIfVisible(this, "Error", ex.Message, "OK");
			}
		}

		private async Task<string> SelectLocalFile()
		{
			var localFile = await FilePicker.PickAsync();
			return localFile?.FullPath ?? "";
		}

		private async Task CopyFile(string sourceFileName, string destFileName)
		{
			// Any earlier image at the destination is removed before the copy.
			if (File.Exists(destFileName)) File.Delete(destFileName);

			await using var sourceStream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read);
			await using var destStream = new FileStream(destFileName, FileMode.Create, FileAccess.ReadWrite);
			
			await sourceStream.CopyToAsync(destStream);
		}

		/// <summary>
		/// Only starts the transfer; the outcome arrives through the three dfuDevice events. Errors
		/// here are shown, not rethrown, so the caller still goes on to set toRevision.
		/// </summary>
		private void StartInstallation(string fileName)
		{
			try
			{
				if (dfuDevice == null) throw new ArgumentException("dfuDevice is null");
				
				// Attached before StartInstallation so no early event is missed.
				dfuDevice.Progress += DfuDevice_Progress;
				dfuDevice.Error += DfuDevice_Error;
				dfuDevice.Done += DfuDevice_Done;
				
				dfuDevice.StartInstallation(fileName);
				
				UpdateStatusLabel.Text = "Updating headset...";
				
				PerformUpdateButton.IsEnabled = false;
				PerformLocalUpdateButton.IsEnabled = false;
			}
			catch (Exception ex)
			{
				UpdateStatusLabel.Text = "Update failed.";
				AlertIfVisible(this, "Error", ex.Message, "OK");
			}
		}

		private void DfuDevice_Progress(double progress)
		{
			// Passed unchanged to the ProgressBar, whose Progress range is 0 to 1.
			UpdateProgress.Progress = progress;
		}
		
		private void DfuDevice_Error(long errorCode, string message)
		{
			UpdateStatusLabel.Text = $"DFU Error: {message}";
		}

		private async void DfuDevice_Done(bool success)
		{
			// On failure as well, the page leaves DFU mode and rescans.
			UpdateStatusLabel.Text = success ? "Update succeeded!" : "Update failed";
			
			headset.ExitDfuMode();
			dfuDevice = null;

			// fromRevision comes from the last normal connection; if the page started with a
			// headset already in DFU mode it is still empty.
			if (success) trackingManager.TrackHeadsetFirmwareUpdated(headset.DeviceSerialNumber, fromRevision, toRevision);

			HeadsetStatusLabel.Text = "Waiting...";
			await Task.Delay(5000);
			
			// ScanForHeadset disconnects any existing connection and scans again, so the revision
			// is read afresh on reconnect.
			await ScanForHeadset();
		}
		
		private async Task<FirmwareUpdateModel> GetFirmwareInfoFromBackend()
		{
			try
			{
				// Only the FirmwareUpdate part of the response is used.
				var response = await apiClient.InitStimulation(headset.DeviceSerialNumber, headset.DeviceFirmwareRevision,
				   TimeZoneInfo.Local.DisplayName, appInstance?.Platform ?? "", appInstance?.AppId ?? "",
				   appInstance?.AppVersion ?? "", App.AppManager.Headset.Model.ModelName, false);
				return response.FirmwareUpdate;
			}
			catch (NetworkException ex)
			{
				await ShowNetworkErrorIfVisible(ex);
				return null;
			}
			catch (Exception ex)
			{
				AlertIfVisible(this, "Error", ex.Message, "OK");
				return null;
			}
		}

		private async Task AlertIfVisible(Page page, string title, string message, string firstButton)
		{
			// Alerts raised while the page is hidden are dropped, not queued.
			if (isPageVisible) await Alert.Show(page, title, message, firstButton, null);
		}

		private async Task ShowNetworkErrorIfVisible(NetworkException ex)
		{
			if (isPageVisible) await Alert.ShowFromException(ex);
		}
		
		private async Task HandleAndroidLocationPermissions()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				var settingsDetector = DependencyService.Get<ISettingsDetector>();
				var bleStatus = await settingsDetector.CheckBlePermissionStatus();
				
				// A request is made only when permission is missing; the denial message depends on
				// whether this device needs location permission for BLE.
				if (bleStatus != PermissionStatus.Granted)
				{
					var newPermissionStatus = await settingsDetector.RequestBlePermission();
					if (newPermissionStatus != PermissionStatus.Granted)
					{
						if (settingsDetector.NeedLocationPermissionForBle())
						{
							await Application.Current.MainPage.DisplayAlert(Lang.Permission_required_alert_title,
							   Lang.Permission_access_location_denied, Lang.Alert_ok);
						}
						else
						{
							await Application.Current.MainPage.DisplayAlert(Lang.Permission_required_alert_title,
							   Lang.Permission_access_bluetooth_denied, Lang.Alert_ok);
						}
					}
				}
			}
		}

		private async Task HandleAndroidStoragePermissions()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				// A denial only alerts; the local update still goes on to the file picker.
				var storageReadStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
				if (storageReadStatus != PermissionStatus.Granted)
				{
					var message = "You need to enable local storage permissions for the app to be able to do update firmware from a local file";
					await Application.Current.MainPage.DisplayAlert(Lang.Permission_required_alert_title, message, Lang.Alert_ok);
				}
			}
		}
	}
}
