/*
 * Each test drives the Host program through a Phone the way a person taps it, then reads the
 * ApiServer's kept file through server.User to check that the server recorded the same step.
 * IClassFixture hands one Server to every test in the class, so each test signs up its own address
 * and reads back only that user. Accounts and finished sessions come from AccountSetup over HTTP,
 * so only the steps under test go through the screens.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static ElraVo.Tests.AccountSetup;

namespace ElraVo.Tests
{
	// Chat sessions, course content and archive, the MADRS questionnaire; through the start program and
	// the server stand-in.
	public class ChatJobTests : IClassFixture<Server>
	{
		readonly Server server;

		public ChatJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void ChatSession_ShowsEveryMessageAndInputType_ResumesWhereItWas_AndResetsAnEarlierAnswer()
		{
			// Registered only, without the welcome session, so Welcome starts from its first
			// message.
			NewAccount(server, "chat8@example.com");
			var tomorrow = DateTime.Today.AddDays(1);
			string data;
			using (var phone = LogIn(server, "chat8@example.com")) {
				// The data folder is kept so that the second Phone below starts on it as the same
				// phone restarted.
				data = phone.DataFolder;
				phone.Do("tap Welcome");
				phone.See("[ChatBubbleView] Shall we begin, or would you like to hear more first?", "[ChatBubbleView] Tell me more");
				phone.Do("tap Tell me more");
				phone.See("[Image] " + server.Url + "media/v1_t.jpg", "[Label InstructionLabel] Select 1 to 3 options", "[Button ConfirmButton] > (disabled)");
				phone.Do("tap v1_t.jpg");
				phone.See("SubPage: YouTubeActivitySubPage", "\"videoId\":\"M7lc1UVf-VE\"");
				// Multiple choice: at most three of the four.
				phone.Do("back", "tap Sleep", "tap Energy", "tap Mood", "tap Focus");
				phone.See("SubPage: ChatSubPage", "[Button ConfirmButton] > (disabled)");
				phone.Do("tap Energy", "tap ConfirmButton");
				phone.See("[ChatBubbleView] Sleep, Mood, Focus", "[Editor TextInput]");
				phone.Do("type TextInput Rather tired", "tap SendButton");
				phone.See("[ChatBubbleView] Rather tired", "media/sun.jpg", "media/rain.jpg");
				phone.Do("tap cloud.jpg");
				// The date picker opens on tomorrow.
				phone.See("media/cloud_t.jpg", "[DatePicker AndroidDatePicker] " + Day(tomorrow));
				// A time already past is refused; a coming one is the answer, and the server plans the session then.
				phone.Do("type AndroidDatePicker " + Day(DateTime.Today), "type AndroidTimePicker 0:00", "tap ConfirmButton");
				phone.See("== Dialog: Try again");
				phone.Do("answer 1", "type AndroidDatePicker " + Day(tomorrow), "type AndroidTimePicker 9:30", "tap ConfirmButton");
				phone.See("[ChatBubbleView] Read about safety", "media/placement_t.jpg", "[ChatBubbleView] Got it");
				var planned = server.User("chat8@example.com")["schedule"].AsArray().Single();
				// Both sides are turned into UTC, so the server's time for 9:30 tomorrow is
				// compared the same way whatever the local offset.
				Assert.Equal(tomorrow.AddHours(9.5).ToUniversalTime(), DateTime.Parse((string)planned["date_scheduled"]).ToUniversalTime());
				phone.Do("tap Read about safety");
				// Line looks only at output printed after the last command, so the link must come
				// from this tap.
				phone.Line("[browser] https://vendor.example/safety");
				phone.Do("tap placement_t.jpg");
				phone.See("SubPage: ImageActivitySubPage", "media/placement.jpg");
			}
			using (var phone = new Phone(server, data)) {
				phone.See("SubPage: ProgramOverviewSubPage");
				phone.Do("tap Welcome");
				phone.See("== Sheet: You started this session before.");
				phone.Do("answer Continue");
				phone.See("SubPage: ChatSubPage", "[ChatBubbleView] Rather tired", "media/placement_t.jpg", "[ChatBubbleView] Got it");
				// Tapping an earlier answer offers to change it; saying yes cuts the chat back to
				// that question.
				phone.Do("tap Rather tired");
				phone.See("== Sheet: Do you want to change your answer?");
				phone.Do("answer Yes, change it");
				var screen = phone.See("[ChatBubbleView] In a few words, how are you feeling today?", "[Editor TextInput]");
				Assert.DoesNotContain("Rather tired", screen);
				Assert.DoesNotContain("Read about safety", screen);
				var user = server.User("chat8@example.com");
				// The server drops the later messages too, leaving m05 last, and withdraws the
				// session planned by the later date answer.
				Assert.Equal("m05", (string)user["sessions"][0]["messages"].AsArray().Last()["message"]["id"]);
				Assert.Empty(user["schedule"].AsArray());
				// The answer is taken afresh and the chat goes on to the image choice again.
				phone.Do("type TextInput Better now", "tap SendButton");
				phone.See("[ChatBubbleView] Better now", "media/sun.jpg");
			}
		}

		[Fact]
		public void LeavingAChat_AsksFirst_AndStartingItAgainBeginsANewUserSession()
		{
			NewAccount(server, "chat8b@example.com");
			using var phone = LogIn(server, "chat8b@example.com");
			phone.Do("tap Welcome");
			phone.See("[ChatBubbleView] Tell me more");
			phone.Do("back");
			phone.See("== Dialog: End session?");
			phone.Do("answer End");
			phone.See("SubPage: ProgramOverviewSubPage");
			Assert.Equal("stopped", (string)server.User("chat8b@example.com")["sessions"][0]["status"]);
			// A stopped session offers Start again, after which the server keeps a second session
			// with two messages so far, and the first one stays.
			phone.Do("tap Welcome");
			phone.See("== Sheet: You started this session before.");
			phone.Do("answer Start again");
			phone.See("SubPage: ChatSubPage", "[ChatBubbleView] Tell me more");
			var sessions = server.User("chat8b@example.com")["sessions"].AsArray();
			Assert.Equal(2, sessions.Count);
			Assert.Equal(2, sessions[1]["messages"].AsArray().Count);
		}

		// An answer that cannot reach the server is kept on the screen with the network message and a retry.
		[Fact]
		public void ChatAnswer_WithTheServerGone_ShowsTheNetworkMessage_AndARetryThatSendsItAgain()
		{
			// A server of its own, since this test shuts it down mid-chat; the login goes without
			// any sign-up, so a fresh server must already know that address.
			using var gone = new Server();
			using var phone = new Phone(gone);
			phone.See("== Page: StartPage");
			phone.Do("tap LoginButton", "type EmailEntry demo@example.com", "type PasswordEntry Blue-Harbor-42", "tap LoginButton", "tap Welcome");
			phone.See("[ChatBubbleView] Tell me more");
			// Disposing kills the server process while the phone keeps running.
			gone.Dispose();
			phone.Do("tap Tell me more");
			const string failed = "[ChatBubbleView] I couldn't reach the server. Please check your internet connection.\n";
			phone.See(failed, "[ChatBubbleView] Try again");
			phone.Do("tap Try again");
			// The unsent answer stays, the retry shows as its own bubble, and each attempt adds
			// the network message.
			phone.See("[ChatBubbleView] Tell me more\n" + failed + "[ChatBubbleView] Try again\n" + failed);
		}

		[Fact]
		public void CourseContent_StartsTheNextSession_WithItsMadrsActivity_AndTheArchiveReplaysFinishedSessionsAndVideos()
		{
			// The welcome session is finished over HTTP, so the course content opens on the next
			// session.
			using var phone = LogInAfterWelcome(server, "chat9@example.com");
			phone.Do("tap Foundations");
			phone.See("SubPage: CourseContentSubPage", "[Label] Welcome", "[Label] Weekly check-in", "[Button StartButton] Start");
			phone.Do("tap StartButton");
			phone.See("[ChatBubbleView] Please answer nine short questions about the past week.", "[ChatBubbleView] Start");
			// The questionnaire in the chat: its scores are the answer, and the next message shows their sum.
			phone.Do("tap Start");
			phone.See("SubPage: MadrsChatActivitySubPage", "How sad or low have you felt this week?");
			// These sum to 1+2+3+4+5+6+0+1+2 = 24, the score the next message must show, and the
			// server must keep them in answer order.
			var scores = new[] { 1, 2, 3, 4, 5, 6, 0, 1, 2 };
			for (var i = 0; i < 9; i++) {
				phone.See($"{i + 1} / 9");
				phone.Do("tap " + scores[i]);
			}
			phone.See("[ChatBubbleView] Your score: 24", "[ChatBubbleView] Not now");
			Assert.Equal(scores, server.User("chat9@example.com")["madrs_results"][0]["scores"].AsArray().Select(s => (int)s));
			phone.Do("tap Not now");
			// Finishing the session asks about the calendar; declining and closing leads through
			// the menu to the archive.
			phone.See("SubPage: FinishedSessionSubPage", "== Dialog: Add to calendar");
			phone.Do("answer No, thanks", "tap Close", "tap MenuButton", "tap Settings", "tap Archive");
			phone.See("SubPage: ArchiveSubPage", "/ Welcome / Get to know the program.", "/ Weekly check-in / How has your week been?");
			phone.Do("tap Get to know the program.");
			// Replaying the welcome shows the answers AccountSetup sent, such as the free text
			// Fine.
			phone.See("SubPage: ChatSubPage", "[ChatBubbleView] Let's go", "[ChatBubbleView] Fine", "[ChatBubbleView] That's all for today!");
			phone.Do("back", "tap Videos");
			phone.See("SubPage: ArchiveSubPage", "How it works", "Living with the headset", "media/v2_t.jpg");
			phone.Do("tap v2_t.jpg");
			phone.See("SubPage: YouTubeActivitySubPage", "\"videoId\":\"YE7VzlLtp-4\"");
		}

		[Fact]
		public void MadrsQuestionnaire_ShowsTheResultAndGraph_ThenSendsTheNetPromoterScore()
		{
			using var phone = LogInAfterWelcome(server, "chat10@example.com");
			phone.Do("tap Mood check");
			phone.See("SubPage: MadrsIntroSubPage", "[Button] Start");
			phone.Do("tap Start");
			// A sum of 20 is moderate; 4 on the ninth question warns of suicidal thoughts.
			for (var i = 1; i <= 9; i++) {
				phone.See($"[Label ToolbarTitleLabel] Question {i} of 9");
				// Eight answers of 2 and a last of 4 give 8 × 2 + 4 = 20, the result shown and the
				// total_score the server keeps.
				phone.Do(i < 9 ? "tap 2" : "tap 4");
			}
			phone.See("SubPage: MadrsResultSubPage", "[Label] 20\n[Label] /\n[Label] 54",
				"Your score shows moderate symptoms of depression.", "You answered that you have thoughts of ending your life.",
				"[Label] Treatment progress", "[Label] " + DateTime.Today.ToString("MMM yyyy"));
			var result = server.User("chat10@example.com")["madrs_results"].AsArray().Single();
			Assert.Equal(20, (int)result["total_score"]);
			phone.Do("tap Close");
			// Send starts disabled; after a 9 and the optional text, both reach the server.
			phone.See("SubPage: NetPromoterScoreSubPage", "[Button] Send (disabled)");
			phone.Do("tap 9", "type optional Easy to follow", "tap Send");
			var screen = phone.See("SubPage: ProgramOverviewSubPage");
			// Once the questionnaire and its score are sent, Mood check leaves the program
			// overview.
			Assert.DoesNotContain("Mood check", screen);
			var promoter = server.User("chat10@example.com")["promoter_scores"].AsArray().Single();
			Assert.Equal(9, (int)promoter["score"]);
			Assert.Equal("Easy to follow", (string)promoter["feedback"]);
		}
	}
}
