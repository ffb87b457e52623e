using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace ElraVo.Tests
{
	/// <summary>Accounts made through the server's HTTP API, as setup for jobs that are about something else.</summary>
	public static class Accounts
	{
		public const string Password = "Quiet-River-77";
		static readonly HttpClient http = new HttpClient();

		public static JsonNode Call(Server server, string method, string path, object body = null, string token = null)
		{
			var request = new HttpRequestMessage(new HttpMethod(method), server.Url + "api/v2/" + path);
			if (body != null)
				request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
			if (token != null)
				request.Headers.Add("Authorization", "Token " + token);
			var response = http.Send(request);
			var text = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
			return JsonNode.Parse(text);
		}

		/// <summary>
		/// A confirmed account that has accepted the privacy policy and the terms and answered the mandatory first
		/// chat session (the first option of each message), so that stimulation is open to it; the stimulations it
		/// has already logged are given as days ago.
		/// </summary>
		public static string New(Server server, string email, params int[] stimulatedDaysAgo)
		{
			Call(server, "POST", "register/", new { email, password = Password });
			server.Get(server.MailLink(email));
			var token = (string)Call(server, "POST", "auth/", new { username = email, password = Password })["token"];
			Call(server, "POST", "agreements/", new { privacy = true, terms_of_use = true }, token);
			var session = Call(server, "POST", "treatment_session/", new { session_id = "ses-intro" }, token);
			var id = (string)session["user_session"]["id"];
			var messages = session["messages"].AsArray();
			while (messages.Count > 0) {
				var message = messages[^1];
				var type = (string)message["response_type"] ?? "default-options";
				var keys = message["options"].AsArray().Select(o => (string)o["key"]).Take(1).ToList();
				if (keys.Count == 0 && type == "default-options")
					break;
				object answer = type == "free-text" ? new { free_text = "fine" } : type == "datetime" ? new { datetime = DateTimeOffset.UtcNow.AddDays(1) } : new { };
				messages = Call(server, "PUT", $"treatment_session/{id}/{message["id"]}/response/{string.Join(",", keys)}/", answer, token)["messages"].AsArray();
			}
			if (stimulatedDaysAgo.Length > 0)
				Call(server, "PUT", "events/", stimulatedDaysAgo.Select(days => new {
					event_id = Guid.NewGuid().ToString(), type = "stimulation", device = "000000", value = 1800,
					date_logged = DateTimeOffset.UtcNow.AddDays(-days),
				}).ToArray(), token);
			return email;
		}

		public static Phone LoggedIn(this Phone phone, string email)
		{
			phone.See("== Page: StartPage");
			phone.Do("tap LoginButton", "type EmailEntry " + email, "type PasswordEntry " + Password, "tap LoginButton");
			phone.See("== Page: MainPage");
			return phone;
		}
	}

	// Jobs 15, 17, 18 (headset information), 19 and 23 through the start program and the server stand-in, whose
	// licence part always refuses.
	public class HeadsetJobTests : IClassFixture<Server>
	{
		readonly Server server;

		public HeadsetJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void StimulationButton_AfterTheIntro_ConnectsTheMockHeadset_AndTheLicenceRefusalOpensActivateHeadset()
		{
			var email = Accounts.New(server, "job15@example.com");
			using var phone = new Phone(server).LoggedIn(email);
			phone.See("SubPage: StimulationEnabledPopup", "You can stimulate now");
			phone.Do("tap OK");
			phone.See("SubPage: ProgramOverviewSubPage");
			phone.Do("tap Getting started with stimulation");
			phone.See("SubPage: StimulationIntroSubPage1");
			phone.Do("tap Start", "tap Next", "tap Next");
			phone.See("SubPage: StimulationIntroSubPage6");
			phone.Do("tap Done");
			phone.See("SubPage: ProgramOverviewSubPage");
			phone.Do("tap TouchArea");
			phone.See("SubPage: PrepareHeadsetChatActivitySubPage");
			phone.Do("tap NextButton", "tap NextButton");
			phone.See("[Button NextButton] Connect");
			phone.Do("tap NextButton");
			phone.See("SubPage: ActivateHeadsetSubPage", "[Entry ActivationCodeEntry]");
		}

		[Fact]
		public void ResetAvailable_PopupSkipped_ThenTheSchedulePageResetsTheSchedule()
		{
			var email = Accounts.New(server, "job17reset@example.com", 12);
			using var phone = new Phone(server).LoggedIn(email);
			phone.See("SubPage: StimulationResetAvailablePopup");
			phone.Do("tap SkipButton");
			phone.See("SubPage: ProgramOverviewSubPage");
			Assert.NotNull(server.User(email)["dismissed"]?["stimulation-reset-available-alert"]);
			phone.Do("tap MenuButton", "tap Stimulation schedule");
			phone.See("SubPage: StimulationScheduleSubPage", "Week 1");
			phone.Do("tap Guide");
			phone.See("[Button] Reset schedule");
			phone.Do("tap Reset schedule");
			phone.See("== Dialog:");
			phone.Do("answer 1");
			phone.See("== Dialog:", "buttons: Close");
			Assert.Single(server.User(email)["resets"].AsArray());
		}

		[Fact]
		public void ResetAvailable_PopupReset_ResetsTheScheduleOnTheServer()
		{
			var email = Accounts.New(server, "job15reset@example.com", 9);
			using var phone = new Phone(server).LoggedIn(email);
			phone.See("SubPage: StimulationResetAvailablePopup");
			phone.Do("tap ResetButton");
			phone.See("SubPage: StimulationResetAvailableAcceptedPopup");
			Assert.Single(server.User(email)["resets"].AsArray());
			phone.Do("tap OK");
			phone.See("SubPage: ProgramOverviewSubPage");
		}

		[Fact]
		public void StimulationSchedule_WithoutStimulations_ShowsHeadsetInformation_ThenTheWeeks()
		{
			var email = Accounts.New(server, "job17@example.com");
			using var phone = new Phone(server).LoggedIn(email);
			phone.See("SubPage: StimulationEnabledPopup");
			phone.Do("tap OK", "tap MenuButton", "tap Stimulation schedule");
			phone.See("SubPage: HeadsetInformationSubPage");
			phone.Do("tap Hear from our users");
			Assert.Contains("reviews", phone.Line("[browser] "));
			phone.Do("tap I already have a headset");
			phone.See("SubPage: StimulationScheduleSubPage", "Week 1", "Week 8");
			phone.Do("tap Guide");
			phone.See("[Button] Reset schedule (disabled)");
		}

		[Fact]
		public void HeadsetAccount_RefusesTheActivationCode_AndResendsTheCode()
		{
			var email = Accounts.New(server, "job19@example.com");
			using var phone = new Phone(server).LoggedIn(email);
			phone.See("SubPage: StimulationEnabledPopup");
			phone.Do("tap OK", "tap MenuButton", "tap Settings");
			phone.See("SubPage: SettingsSubPage");
			phone.Do("tap Headset account");
			phone.See("SubPage: InactiveHeadsetAccountSubPage");
			phone.Do("type ActivationCodeEntry abc123", "tap Activate");
			phone.See("The activation code is not valid");
			phone.Do("tap Send me the code again");
			phone.See("SubPage: ResendActivationCodeSubPage");
			phone.Do("type Email1Entry " + email, "type Email2Entry other@example.com", "tap SendButton");
			phone.See("SubPage: ResendActivationCodeSubPage", "don't match");
			phone.Do("type Email2Entry " + email, "tap SendButton");
			phone.See("SubPage: InactiveHeadsetAccountSubPage", email);
			Assert.Single(server.User(email)["activation_attempts"].AsArray());
		}

		[Fact]
		public void ActivationCode_FifthRefusal_SaysTooManyAttempts_AndGoesHome()
		{
			var email = Accounts.New(server, "job19attempts@example.com");
			using var phone = new Phone(server).LoggedIn(email);
			phone.See("SubPage: StimulationEnabledPopup");
			phone.Do("tap OK", "tap MenuButton", "tap Settings", "tap Headset account");
			phone.See("SubPage: InactiveHeadsetAccountSubPage");
			for (var i = 0; i < 4; i++)
				phone.Do("type ActivationCodeEntry code" + i + "xx", "tap Activate", "wait 2.5");
			phone.See("The activation code is not valid");
			phone.Do("type ActivationCodeEntry code4xx", "tap Activate");
			phone.See("== Dialog:", "24");
			phone.Do("answer 1");
			phone.See("SubPage: SettingsSubPage");
		}

		[Fact]
		public void DebugMenu_FromTheSlogan_StimulatesAndShamsWithoutTheServer_AndOpensItsPages()
		{
			using var phone = new Phone(server);
			phone.See("== Page: StartPage");
			phone.Do(Enumerable.Repeat("tap Treatment for depression at home", 5).ToArray());
			phone.See("== Page: DebugMenuPage");
			phone.Do("tap StimulateButton");
			phone.See("== Page: HeadsetScanningPage", "ABC (rssi: -50)");
			phone.Do("tap ABC (rssi: -50)");
			phone.See("[Label StatusLabel] UserDetected", "Serial number: 000000", "Actual Current: 0/2000");
			phone.Do("tap StartButton");
			phone.See("[Label StatusLabel] RampUp");
			phone.Do("tap PauseButton");
			phone.See("[Label StatusLabel] RampDown");
			phone.Do("back", "back", "tap ShamButton");
			phone.See("== Page: HeadsetScanningPage", "ABC (rssi: -50)");
			phone.Do("tap ABC (rssi: -50)");
			phone.See("[Label StatusLabel] UserDetected", "/1000");
			phone.Do("tap StartButton");
			phone.See("[Label StatusLabel] RampUp", "Actual Current: 0/1000");
			phone.Do("back", "back", "tap FirmwareUpdateButton");
			phone.See("== Page: DebugMenuPage", "== Dialog: Error");
			phone.Do("answer OK", "tap LocalNotificationButton");
			phone.See("== Page: NotificationDebugPage", "Permission: Authorized");
			phone.Do("tap Create Notification");
			phone.See("== Local notification", "Debug notification");
			phone.Do("back", "tap CameraButton");
			phone.See("== Page: CameraDebugPage");
			phone.Do("back");
			phone.See("== Page: DebugMenuPage");
		}
	}
}
