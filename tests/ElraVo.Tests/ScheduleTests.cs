// The schedule's reminders (each open item that asks for one becomes a scheduled local notification) and calendar entries.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ElraVo.Api.V2;
using ElraVo.Models;
using Force.Crc32;
using Plugin.Calendars;
using Plugin.LocalNotification;
using Xunit;
using static ElraVo.Tests.TestHost;

namespace ElraVo.Tests
{
	[Collection("Rules")]
	public class ScheduleTests
	{
		[Fact]
		public async Task ScheduleUpdate_SchedulesARemindersOnlyForItemsThatAskForOne()
		{
			await NewUser();
			// The calendar question is marked as already asked before any schedule is saved.
			App.AppManager.UserManager.CurrentUserSettings.HasAskedAboutCalendar = true;
			var schedule = App.AppManager.ScheduleManager;
			var updates = 0;
			// Each ScheduleUpdated raise is counted, so the test can wait for the first save
			// before it starts the second.
			schedule.ScheduleUpdated += response => updates++;
			var when = DateTimeOffset.Now.AddDays(1);

			// This first item has its reminder off; the later save leaves a single item in the
			// cache, and that one item is the one reminded.
			Assert.True(await OnMain(() => schedule.SaveNextStimulationScheduleItem(when.AddHours(1), false)));
			await Until(() => updates == 1, 5);
			Assert.True(await OnMain(() => schedule.SaveNextStimulationScheduleItem(when, true)));
			await Until(() => LocalNotificationCenter.Requests.Count > 0, 5);

			var item = (await schedule.Cacher.LoadCachedResponse()).ScheduleItems.Single();
			var reminder = LocalNotificationCenter.Requests.Single();
			// The notification id is the CRC32 of the item id's ASCII bytes, cast to int; in the
			// default unchecked context any value above int.MaxValue wraps to a negative id.
			Assert.Equal((int)Crc32Algorithm.Compute(Encoding.ASCII.GetBytes(item.id)), reminder.NotificationId);
			Assert.Equal(item.Title, reminder.Title);
			// The notify time may differ from the scheduled local time by up to one second.
			Assert.Equal(when.LocalDateTime, reminder.Schedule.NotifyTime.Value, TimeSpan.FromSeconds(1));
		}

		[Fact]
		public async Task Reminders_OfItemsWhoseIdsShareTheirStartOrAreShort_AreEachKept()
		{
			await NewUser();
			App.AppManager.UserManager.CurrentUserSettings.HasAskedAboutReminderNotifications = true;
			// Two ids share their first four characters and one is only two characters long, yet
			// each must get its own notification id.
			var items = new[] { "5f3a01", "5f3a02", "7b" }.Select(id => new ScheduleItemModel { id = id, Remind = true, DateScheduled = DateTimeOffset.Now.AddDays(1) }).ToList();
			// The private AttemptUpdateReminders is reached by reflection and invoked on
			// Application.Current, the running App; its Task<bool> is awaited on the main thread.
			var updateReminders = typeof(App).GetMethod("AttemptUpdateReminders", BindingFlags.Instance | BindingFlags.NonPublic);

			await OnMain(() => (Task<bool>)updateReminders.Invoke(Xamarin.Forms.Application.Current, new object[] { new ScheduleResponseModel { ScheduleItems = items } }));

			Assert.Equal(3, LocalNotificationCenter.Requests.Select(request => request.NotificationId).Distinct().Count());
		}

		[Fact]
		public async Task Calendar_GetsEachOpenItemOnce()
		{
			await NewUser();
			var settings = App.AppManager.UserManager.CurrentUserSettings;
			settings.HasAskedAboutCalendar = true;
			var schedule = App.AppManager.ScheduleManager;
			var events = App.AppManager.StimulationEventsManager;
			// The first item is due now; the stimulation event saved from the backup should mark
			// it completed once it is synced.
			await OnMain(() => schedule.SaveNextStimulationScheduleItem(DateTimeOffset.Now, false));
			settings.CurrentStimulationEventBackup = events.CreateStimulationEvent(1500);
			await OnMain(() => events.HandleUnsavedStimulation());
			// Each round syncs the events and reloads the schedule from the server, until the one
			// item reads as completed or 5 s pass.
			await Until(async () => {
				events.SyncEvents();
				await OnMain(() => schedule.Cacher.LoadResponse());
				return (await schedule.Cacher.LoadCachedResponse()).ScheduleItems.Single().Completed;
			}, 5);
			await OnMain(() => schedule.SaveNextStimulationScheduleItem(DateTimeOffset.Now.AddDays(1), false));
			var loaded = await schedule.Cacher.LoadCachedResponse();

			// The same response is applied twice; the calendar must still hold one entry per open
			// item.
			await OnMain(() => App.AppManager.CalendarManager.UpdateCalendar(loaded));
			await OnMain(() => App.AppManager.CalendarManager.UpdateCalendar(loaded));

			var calendar = (await CrossCalendars.Current.GetCalendarsAsync()).Single();
			// The window from yesterday to three days ahead covers both items, yet only the open
			// one appears.
			var entry = Assert.Single(await CrossCalendars.Current.GetEventsAsync(calendar, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(3)));
			var open = loaded.ScheduleItems.Single(item => !item.Completed);
			Assert.Equal(open.Title, entry.Name);
			Assert.Equal(open.LocalDateScheduled.DateTime, entry.Start);
		}
	}
}
