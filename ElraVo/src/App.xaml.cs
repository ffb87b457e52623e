using Acr.UserDialogs;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Managers;
using ElraVo.Models;
using ElraVo.Pages;
using ElraVo.Utils;
using Force.Crc32;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.LocalNotification;
using AndroidOption = Plugin.LocalNotification.AndroidOption;
using iOSOption = Plugin.LocalNotification.iOSOption;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application {
		public const string AndroidNotificationsChannelId = "flow-app-channel";

		public static App Instance { get; private set; }
		public static AppManager AppManager { get; private set; }
		public static PageController PageController { get; private set; }

		public App() {
			Instance = this;

			// Loads the resources declared in App.xaml; BulletList resolves its styles from them
			// by key.
			InitializeComponent();

			// Init language
			DependencyService.Get<ILocalize>().SetSupportedLocale();
			var iso_language = DependencyService.Get<ILocalize>().GetCurrentCultureInfo().Name;

			AppManager = new AppManager(Config.MainApiUrl, Config.TicketApiUrl, Config.SegmentToken, iso_language);

			// Runs before the event handlers are attached, so MainPage and PageController are set
			// before any manager event can fire.
			SetStartPageFromLoginState();

			// Add events that the AppManager calls
			AppManager.NewVersionAvailable += AppManager_NewVersionAvailable;
			AppManager.UserManager.UserLogOut += UserManager_UserLogOut;
			AppManager.ScheduleManager.ScheduleUpdated += ScheduleManager_ScheduleUpdated;
		}

		protected override void OnAppLinkRequestReceived(Uri uri) {
			// This is the case where users have followed a deeplink, and are about to reach the app itself.
			// Calling SetStartPageFromLoginState will make sure that the user ends up on a page they can see
			// given their current login state
			SetStartPageFromLoginState();
		}

		private void SetStartPageFromLoginState() {
			// A logged-in user with an unconfirmed email is held on the confirmation page.
			if (AppManager.UserManager.IsLoggedIn) {
				if (AppManager.UserManager.IsEmailAddressConfirmed) {
					// Login
					PageController = new PageController(new MainPage());
				}
				else {
					// User needs to validate email address before entering the app
					PageController = new PageController(new ConfirmEmailPage());
				}
			}
			else {
				// Start page
				PageController = new PageController(new StartPage());
			}

			MainPage = PageController;
		}

		private async void UserManager_UserLogOut(UserModel user) {
			// Peek returns the top page of the navigation stack.
			System.Type currentPage = PageController.Peek().GetType();
			System.Type[] allowedPages = { typeof(LoginPage), typeof(CreateAccountPage), typeof(StartPage) };

			// Login, sign-up and start pages are left in place on logout; any other page is
			// replaced by the start page.
			if (!allowedPages.Contains(currentPage)) {
				await PageController.ShowPage(new StartPage());
			}
		}

		protected override void OnStart() {
			AppCenter.Start(
				"android=" + Config.AndroidAppCenterToken + ";"
				+ "ios=" + Config.iOSAppCenterToken + ";",
				typeof(Analytics), typeof(Crashes)
			);

			AppManager.OnAppStarted(Device.RuntimePlatform, AppInfo.PackageName, AppInfo.BuildString, VersionTracking.CurrentVersion);
		}

		/// <summary>
		/// With forceUpdate the loop never ends, so the user cannot get past the dialog; each pass
		/// reopens the update link.
		/// </summary>
		private static async void AppManager_NewVersionAvailable(string updateLink, bool forceUpdate) {
			// A forced update shows the dialog again until the user updates; otherwise it is shown once.
			do {
				bool wantsToUpdate;
				if (forceUpdate) {
					await UserDialogs.Instance.AlertAsync(Lang.App_Update_required_message, Lang.App_Update_required, Lang.App_Update);
					wantsToUpdate = true;
				}
				else {
					wantsToUpdate = await UserDialogs.Instance.ConfirmAsync(Lang.App_Update_required_message, Lang.App_Update_available, Lang.App_Update, Lang.App_Not_now);
				}

				// An empty link still shows the dialog but opens nothing.
				if (wantsToUpdate && updateLink.HasValue()) {
					try {
						await Launcher.TryOpenAsync(updateLink);
					}
					catch (UriFormatException ex) {
						Crashes.TrackError(ex); // Unexpected invalid string, try handle it but write to App Center if it fails
					}
				}
			} while (forceUpdate);
		}

		protected override async void OnResume() {
			await AppManager.OnAppResumed(Device.RuntimePlatform, AppInfo.PackageName, AppInfo.BuildString, VersionTracking.CurrentVersion);
		}

		protected override async void OnSleep() {
			// App closing is only tracked on Android
			if (Device.RuntimePlatform == Device.Android) {
				await AppManager.OnAppClosed();
			}
		}

		/// <summary>
		/// async void, so any exception must be caught here; otherwise it would go unobserved and
		/// could crash the app.
		/// </summary>
		private async void ScheduleManager_ScheduleUpdated(ScheduleResponseModel schedule) {
			try {
				bool didAddReminders = await AttemptUpdateReminders(schedule);

				// If the reminder prompt was just shown and the calendar question has never been
				// asked, the calendar prompt waits for a later schedule update rather than
				// following straight after.
				if (didAddReminders && !AppManager.UserManager.CurrentUserSettings.HasAskedAboutCalendar) {
					return;
				}

				await AttemptUpdateCalendar(schedule);
			}
			catch (Exception ex) {
				await UserDialogs.Instance.AlertAsync(Lang.UnexpectedErrorAlert_text, Lang.UnexpectedErrorAlert_title, Lang.Alert_ok);
				AppManager.TrackingManager.TrackError(ex, true);
			}
		}

		#region Reminders
		private async Task<bool> AttemptUpdateReminders(ScheduleResponseModel schedule) {
			bool anyReminders = false;

			if (schedule.ScheduleItems != null) {
				foreach (ScheduleItemModel scheduleItem in schedule.ScheduleItems) {
					if (scheduleItem.Completed || !scheduleItem.Remind) {
						continue;
					}

					anyReminders = await UpdateReminder(scheduleItem) || anyReminders;
				}
			}

			return anyReminders;
		}

		private async Task<bool> UpdateReminder(ScheduleItemModel scheduleItem) {
			bool hasAskedForPermission = false;
			if (!AppManager.UserManager.CurrentUserSettings.HasAskedAboutReminderNotifications) {
				hasAskedForPermission = await AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_reminders);

				// The flag is only set when permission is granted, so after a refusal the prompt
				// comes back on the next open item.
				AppManager.UserManager.CurrentUserSettings.HasAskedAboutReminderNotifications = hasAskedForPermission;
			}

			try {
				// Plugin only accepts int as an id, hence the conversion. The CRC-32 of the whole id gives each item its own int, the same on every run
				int idNumber = (int)Crc32Algorithm.Compute(Encoding.ASCII.GetBytes(scheduleItem.id));
				var request = new NotificationRequest {
					NotificationId = idNumber,
					Title = scheduleItem.Title,
					Description = scheduleItem.Text,
					Schedule = { NotifyTime = scheduleItem.LocalDateScheduled.DateTime },
					Android = { IconSmallName = new AndroidOption.AndroidIcon("flow_white_icon"), ChannelId = AndroidNotificationsChannelId, Priority = AndroidOption.AndroidPriority.High },
					iOS = { Priority = iOSOption.iOSPriority.High },
				};

				await LocalNotificationCenter.Current.Show(request);
			}
			catch (Exception ex) {
				AppManager.TrackingManager.TrackError(ex, true);
			}

			// This returns whether permission was granted by a prompt shown in this call, not
			// whether a reminder was scheduled; it is false whenever the user had already been
			// asked.
			return hasAskedForPermission;
		}
		#endregion

		#region Calendar
		private async Task AttemptUpdateCalendar(ScheduleResponseModel schedule) {
			bool shouldUpdateCalendar = await ShallAddScheduledItemsToCalendar();

			if (!shouldUpdateCalendar) {
				// Do not add calendar items
				return;
			}

			// Permissions may have been revoked even if 'ShallAddScheduledItemsToCalendar' is true,
			// so they are checked again here
			bool canAddItems = await AttemptEnableCalendarPermissions();

			if (!canAddItems) {
				// Permissions not granted, abort
				return;
			}

			// All good, permissions enabled by the user & the app to handle calendar events
			await AppManager.CalendarManager.UpdateCalendar(schedule);
		}

		/// <summary>
		/// Checks if the flow app should attempt to add calendar items. If the user hasn't answered whether he wants
		/// calendar items added, he's asked before the return value is calculated.
		/// </summary>
		/// <returns>True if the flow app shall add stuff to the calendar, false otherwise</returns>
		private async Task<bool> ShallAddScheduledItemsToCalendar() {
			if (!AppManager.UserManager.CurrentUserSettings.HasAskedAboutCalendar) {
				bool response = await Alert.Show(PageController.CurrentPage, Lang.AddToCalendar_Title, Lang.AddToCalendar_Message, Lang.AddToCalendar_YesButton, Lang.AddToCalendar_NoButton);
				AppManager.TrackingManager.TrackAddToCalendarQuestion(response);

				AppManager.UserManager.CurrentUserSettings.AddScheduledItemsToCalendar = response;
				// Saved right away so the question is asked once, whatever the answer.
				AppManager.UserManager.CurrentUserSettings.HasAskedAboutCalendar = true;
				AppManager.UserManager.SaveUserSettings();
			}

			return AppManager.UserManager.CurrentUserSettings.AddScheduledItemsToCalendar;
		}

		private async Task<bool> AttemptEnableCalendarPermissions() {
			// Read is only requested once write is granted, so a refusal of write never prompts
			// for read.
			bool canWrite = await AttemptEnableCalendarPermission<Permissions.CalendarWrite>();
			if (!canWrite) {
				return false;
			}

			bool canRead = await AttemptEnableCalendarPermission<Permissions.CalendarRead>();
			return canRead;
		}

		private async Task<bool> AttemptEnableCalendarPermission<TPermission>() where TPermission : Permissions.BasePermission, new() {
			PermissionStatus status = await Permissions.CheckStatusAsync<TPermission>();

			if (status != PermissionStatus.Granted) {
				if (Permissions.ShouldShowRationale<TPermission>()) {
					await UserDialogs.Instance.AlertAsync(Lang.Calendar_reminders, Lang.Permission_required_alert_title, Lang.Alert_ok);
				}

				// Task.FromResult wraps a value that is already awaited, so status is just the
				// request result.
				status = await Task.FromResult(await Permissions.RequestAsync<TPermission>());
			}

			return status == PermissionStatus.Granted;
		}
		#endregion
	}
}
