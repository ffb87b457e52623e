// ScheduleManager's reminders: the app turns each open schedule item that asks for a reminder into a scheduled local notification.
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.LocalNotification;
using Xunit;
using static ElraVo.Tests.TestHost;

namespace ElraVo.Tests
{
	[Collection("App")]
	public class ScheduleTests
	{
		[Fact]
		public async Task ScheduleUpdate_SchedulesARemindersOnlyForItemsThatAskForOne()
		{
			await NewUser();
			App.AppManager.UserManager.CurrentUserSettings.HasAskedAboutCalendar = true;
			var schedule = App.AppManager.ScheduleManager;
			var updates = 0;
			schedule.ScheduleUpdated += response => updates++;
			var when = DateTimeOffset.Now.AddDays(1);

			Assert.True(await OnMain(() => schedule.SaveNextStimulationScheduleItem(when.AddHours(1), false)));
			await Until(() => updates == 1, 2);
			Assert.True(await OnMain(() => schedule.SaveNextStimulationScheduleItem(when, true)));
			await Until(() => LocalNotificationCenter.Requests.Count > 0, 3);

			var item = (await schedule.Cacher.LoadCachedResponse()).ScheduleItems.Single();
			var reminder = LocalNotificationCenter.Requests.Single();
			Assert.Equal(BitConverter.ToInt32(Encoding.ASCII.GetBytes(item.id), 0), reminder.NotificationId);
			Assert.Equal(item.Title, reminder.Title);
			Assert.Equal(when.LocalDateTime, reminder.Schedule.NotifyTime.Value, TimeSpan.FromSeconds(1));
		}
	}
}
