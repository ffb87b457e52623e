/*
 * Checks what the app keeps on the phone: activity chart values, and the reminder and calendar
 * entry read from the phone's stored JSON files. It also checks where tapped notifications lead.
 * Two tests restart on the same data folder or read kept files; the third pushes notifications and
 * taps each one by the id shown on screen.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static ElraVo.Tests.AccountSetup;

namespace ElraVo.Tests
{
	// Activity charts, reminders and calendar entries, notifications; through the start program and
	// the server stand-in.
	public class ScheduleJobTests : IClassFixture<Server>
	{
		readonly Server server;

		public ScheduleJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void ActivityCharts_KeepMoodAndMasteryPerDay_OnThePhone()
		{
			NewAccount(server, "chat11@example.com");
			// One chart row: the hour label, its text entry, then the mood and mastery values that
			// fill {0} and {1}.
			const string row = "[Label] 09:00\n[Entry]\n[Label] {0}\n[Label] {1}\n";
			string data;
			using (var phone = LogIn(server, "chat11@example.com")) {
				data = phone.DataFolder;
				phone.Do("tap MenuButton", "tap Activity charts");
				phone.See("SubPage: ActivityChartsSubPageAndroid", "[Label CurrentDateLabel] Today", string.Format(row, 0, 0));
				// A slider stops on whole steps; a whole number is kept as it is.
				phone.Do("tap 09:00", "type DepressionValueSlider 6.6", "type MasteryValueSlider 3");
				// 6.6 shows as 7, and 3 stays 3, in both the row and the sliders.
				phone.See(string.Format(row, 7, 3), "[Slider DepressionValueSlider] 7", "[Slider MasteryValueSlider] 3");
			}
			using (var phone = new Phone(server, data)) {
				phone.See("SubPage: ProgramOverviewSubPage");
				phone.Do("tap MenuButton", "tap Activity charts");
				phone.See("SubPage: ActivityChartsSubPageAndroid", string.Format(row, 7, 3));
				// The previous day has its own empty row, so the values are kept per day.
				phone.Do("tap PreviousDayCommand");
				phone.See("[SvgCachedImage NextDayButton]", string.Format(row, 0, 0));
			}
		}

		[Fact]
		public void FinishingASession_SchedulesTheReminder_AndAddsTheCalendarEntry()
		{
			var token = NewAccount(server, "chat13@example.com");
			var planned = DateTime.Now.AddSeconds(20);
			// Planned is 20 seconds ahead and cut to whole seconds before it is passed on, so the
			// exact equality with the kept NotifyTime can hold.
			planned = planned.AddTicks(-(planned.Ticks % TimeSpan.TicksPerSecond));
			WelcomeAnsweredUpToTheEnd(server, token, planned);
			using var phone = LogIn(server, "chat13@example.com");
			phone.Do("tap Welcome");
			phone.See("== Sheet: You started this session before.");
			phone.Do("answer Continue");
			phone.See("SubPage: ChatSubPage", "[ChatBubbleView] Got it");
			phone.Do("tap Got it");
			phone.See("== Dialog: Add to calendar");
			phone.Do("answer Yes, add them");
			phone.See("SubPage: FinishedSessionSubPage");
			// Exactly one local notification is kept, at the planned time; the calendar entry ends
			// 30 minutes after it.
			var reminder = Kept(phone, "localnotifications.json").AsArray().Single();
			Assert.Equal("Time for your next session", (string)reminder["Title"]);
			Assert.Equal(planned, DateTime.Parse((string)reminder["Schedule"]["NotifyTime"]));
			var entry = Kept(phone, "calendars.json")["Events"]["1"].AsArray().Single();
			Assert.Equal("Your next chat session is waiting for you.", (string)entry["Description"]);
			Assert.Equal(planned.AddMinutes(30), DateTime.Parse((string)entry["End"]));
			// The larger wait given to See covers the reminder firing about 20 seconds after it
			// was planned.
			phone.See(90, $"== Local notification {(int)reminder["NotificationId"]}: Time for your next session / Your next chat session is waiting for you.");
		}

		[Fact]
		public void TappedNotifications_OpenTheAdherenceAlert_ThePaymentFailedPage_AndTheApp()
		{
			NewAccount(server, "chat14@example.com");
			using var phone = LogIn(server, "chat14@example.com");
			// Pushes a message, reads the notification id from the screen (the pattern allows a
			// negative id), taps that notification and returns the id.
			string Tap(string push, string title)
			{
				phone.Do("push " + push);
				var id = Regex.Match(phone.See($": {title} / "), $@"== Notification (-?\d+): {title} /").Groups[1].Value;
				phone.Do("notify tap " + id);
				return id;
			}
			Tap("Keep going|You missed some stimulations|overview_item={\"type\":\"adherence-alert\"}", "Keep going");
			phone.See("SubPage: AdherenceAlertSubPage");
			phone.Do("home");
			Tap("Payment failed|Please update your card|overview_item={\"type\":\"subscription-payment-failed\","
				+ "\"meta\":{\"order_url\":\"https://shop.example/order/7\",\"cancellation_url\":\"https://shop.example/cancel/7\"}}", "Payment failed");
			phone.See("SubPage: PaymentFailedSubPage", "[Button] Update payment details");
			phone.Do("tap Update payment details");
			phone.Line("[browser] https://shop.example/order/7");
			phone.Do("home");
			Tap("Mood check|Time for your weekly questions|overview_item={\"type\":\"madrs-questionnaire\"}", "Mood check");
			// The Mood check notification only opens the main page and leaves no notification on
			// the screen.
			var screen = phone.See("== Page: MainPage");
			Assert.DoesNotContain("== Notification", screen);
		}
	}
}
