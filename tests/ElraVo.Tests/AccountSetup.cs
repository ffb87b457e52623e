using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace ElraVo.Tests
{
	// What the job tests set up through the server's HTTP API, as the app itself sends it, and the steps they share.
	static class AccountSetup
	{
		public const string Password = "Quiet-River-77";
		static readonly HttpClient http = new HttpClient();

		public static JsonNode Call(Server server, string method, string path, object body, string token = null)
		{
			var request = new HttpRequestMessage(new HttpMethod(method), server.Url + "api/v2/" + path);
			if (body != null)
				request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
			if (token != null)
				request.Headers.Authorization = new AuthenticationHeaderValue("Token", token);
			using var response = http.Send(request);
			var text = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {text}");
			return JsonNode.Parse(text);
		}

		// A confirmed account that has agreed to the privacy policy and the terms; returns its token.
		public static string NewAccount(Server server, string email)
		{
			Call(server, "POST", "register", new { email, password = Password });
			server.Get(server.MailLink(email));
			var token = (string)Call(server, "POST", "auth", new { username = email, password = Password })["token"];
			Call(server, "POST", "agreements", new { privacy = true, terms_of_use = true }, token);
			return token;
		}

		// The welcome session ("ses-intro") answered up to its last question ("Got it"), the next session planned at the
		// given time; returns the user session's id.
		public static string WelcomeAnsweredUpToTheEnd(Server server, string token, DateTime planned)
		{
			var id = (string)Call(server, "POST", "treatment_session", new { session_id = "ses-intro" }, token)["user_session"]["id"];
			foreach (var (answer, body) in new (string, object)[] { ("m02/response/yes", null), ("m04/response/sleep", null),
				("m05/response", new { free_text = "Fine" }), ("m06/response/sun", null),
				("m07/response", new { datetime = planned.ToUniversalTime().ToString("O") }) })
				Call(server, "PUT", $"treatment_session/{id}/{answer}", body, token);
			return id;
		}

		// The welcome session finished: the program's mandatory first item, which keeps the other items and the
		// stimulation button shut until it is done.
		public static void FinishWelcomeSession(Server server, string token)
		{
			var id = WelcomeAnsweredUpToTheEnd(server, token, DateTime.Now.AddDays(1));
			Call(server, "PUT", $"treatment_session/{id}/m10/response/ok", null, token);
		}

		// A day's stimulation some days ago, as the app reports it.
		public static void Stimulated(Server server, string token, int daysAgo, int seconds = 1800) =>
			Call(server, "PUT", "events", new[] { new {
				event_id = Guid.NewGuid().ToString(), type = "stimulation", device = "000000",
				date_logged = DateTimeOffset.UtcNow.AddDays(-daysAgo), value = seconds,
			} }, token);

		// A new account with the welcome session done, so that stimulation is open to it, and the stimulations it logged:
		// so many seconds, so many days ago; returns the address.
		public static string StimulationOpen(Server server, string email, params (int DaysAgo, int Seconds)[] stimulations)
		{
			var token = NewAccount(server, email);
			FinishWelcomeSession(server, token);
			foreach (var stimulation in stimulations)
				Stimulated(server, token, stimulation.DaysAgo, stimulation.Seconds);
			return email;
		}

		public static Phone LogIn(Server server, string email, string password = Password)
		{
			var phone = new Phone(server);
			phone.See("== Page: StartPage");
			phone.Do("tap LoginButton", $"type EmailEntry {email}", $"type PasswordEntry {password}", "tap LoginButton");
			phone.See("SubPage: ProgramOverviewSubPage");
			return phone;
		}

		// Other items wait until the welcome session is done; then stimulation is announced.
		public static Phone LogInAfterWelcome(Server server, string email)
		{
			FinishWelcomeSession(server, NewAccount(server, email));
			var phone = LogIn(server, email);
			phone.See("SubPage: StimulationEnabledPopup");
			phone.Do("tap OK");
			phone.See("SubPage: ProgramOverviewSubPage", "/ Weekly check-in /");
			return phone;
		}

		public static void OpenSettings(Phone phone)
		{
			phone.Do("tap MenuButton", "tap Settings");
			phone.See("SubPage: SettingsSubPage", "[Slider ReadingSpeedSlider]");
		}

		public static JsonNode Kept(Phone phone, string file) => JsonNode.Parse(File.ReadAllText(Path.Combine(phone.DataFolder, file)));

		public static string Day(DateTime date) => date.ToString("yyyy-MM-dd");

		public static int Count(string screen, string line) => screen.Split(line).Length - 1;

		public static void Wait(Func<bool> shown, Phone phone)
		{
			for (var until = DateTime.UtcNow.AddSeconds(30); !shown(); Thread.Sleep(200))
				Assert.True(DateTime.UtcNow < until, "The screen did not change as expected:\n" + phone.Screen);
		}

		public static void Gone(Phone phone, string text) => Wait(() => !phone.Screen.Contains(text), phone);
	}
}
