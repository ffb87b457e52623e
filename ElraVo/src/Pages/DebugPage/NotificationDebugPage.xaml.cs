/*
 * Debug page for local notifications. While the page is visible, it checks the platform's
 * notification permission once per second and shows the result in a label. Its buttons ask for
 * permission, open the app's settings, schedule a test notification, and show the app's permission
 * dialog with one of three explanation texts. OnAppearing starts the polling loop, and
 * OnDisappearing clears the shared flag that ends it.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotification;
using AndroidOption = Plugin.LocalNotification.AndroidOption;
using iOSOption = Plugin.LocalNotification.iOSOption;
using System.Text;

namespace ElraVo.Pages.DebugPage {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationDebugPage : ContentPage {
		/// <summary>
		/// Read by the polling loop and cleared by OnDisappearing, which ends the loop after its
		/// current one-second wait.
		/// </summary>
		private bool shallPollPermissions;
		
		public NotificationDebugPage() {
			InitializeComponent();
		}

		protected override void OnAppearing() {
			StartPollingPermission();
		}

		protected override void OnDisappearing() {
			StopPollingPermissions();
		}

		/// <summary>
		/// Runs fire-and-forget. Each pass starts a permission check without awaiting it and then
		/// waits one second, so the label refreshes about once per second while the flag stays set.
		/// </summary>
		private async void StartPollingPermission() {
			shallPollPermissions = true;
			while (shallPollPermissions) {
				CheckPermission();
				await Task.Delay(1000);
			}
		}
		
		private void StopPollingPermissions() {
			shallPollPermissions = false;
		}

		private async void CheckPermission() {
			// The label changes only when this platform query completes, which can be after the
			// next poll has started.
			NotificationPermission permission = await DependencyService.Get<ISettingsDetector>().AreLocalNotificationsEnabled();
			PermissionLabel.Text = $"Permission: {permission}";
		}

		private async void AskPermission_Clicked(object sender, EventArgs e) {
			await DependencyService.Get<ISettingsDetector>().AskLocalNotificationPermission();
		}

		private void ShowSettings_Clicked(object sender, EventArgs e) {
			AppInfo.ShowSettingsUI();
		}

		private async void CreateNotification_Clicked(object sender, EventArgs e) {
			// Reads the first four ASCII bytes as an Int32, so every tap yields the same
			// notification ID.
			int notificationId = BitConverter.ToInt32(Encoding.ASCII.GetBytes("DebugNotification"), 0);
			// Scheduled three seconds after the tap, on the Android channel named here, with high
			// priority on both platforms.
			NotificationRequest request = new NotificationRequest {
				NotificationId = notificationId,
				Title = "Debug notification",
				Description = "Debug notification",
				Schedule = {
					NotifyTime = DateTime.Now + TimeSpan.FromSeconds(3),
				},
				Android = {
					IconSmallName = new AndroidOption.AndroidIcon("flow_white_icon"),
					ChannelId = "flow-app-channel",
					Priority = AndroidOption.AndroidPriority.High,
				},
				iOS = {
					Priority = iOSOption.iOSPriority.High,
				},
			};
			await LocalNotificationCenter.Current.Show(request);
		}

		/// <summary>
		/// The three dialog handlers differ only in the localized explanation text they pass to the
		/// notification manager.
		/// </summary>
		private void StimulationPermissionDialog_Clicked(object sender, EventArgs e) {
			App.AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_notfications_stimulation);
		}

		private void ReminderPermissionDialog_Clicked(object sender, EventArgs e) {
			App.AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_reminders); 
		}

		private void ClinicPermissionDialog_Clicked(object sender, EventArgs e) {
			App.AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_notfications_clinic);
		}
	}
}
