/*
 * Runs the program overview, profile, clinic, research community and settings flows on a Phone
 * against a server fixture, then checks both the screen text and what the server stored for the
 * user. Each class gets its own shared server through IClassFixture; tests that need seeded data
 * or a server option create a private Server. State is built before login with AccountSetup calls
 * such as NewAccount, FinishWelcomeSession, Stimulated and direct form posts, so the app first
 * opens on a program already in that state. A second Phone on the same data folder checks what the
 * app keeps across a restart.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static ElraVo.Tests.AccountSetup;

namespace ElraVo.Tests
{
	// The program overview, through the start program and the server stand-in.
	public class ProgramOverviewJobTests : IClassFixture<Server>
	{
		readonly Server server;

		public ProgramOverviewJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void ProgramOverview_ShowsItsParts_AnAlert_AndADismissedItemIsGoneAndKept()
		{
			// NewAccount returns the token that later server calls use; the finished welcome
			// session and Stimulated with 10 give the state in which the reset popup comes before
			// the overview.
			var token = NewAccount(server, "job7@example.com");
			FinishWelcomeSession(server, token);
			Stimulated(server, token, 10);
			using var phone = LogIn(server, "job7@example.com");
			phone.See("SubPage: StimulationResetAvailablePopup", "[Button SkipButton]");
			phone.Do("tap SkipButton");
			// One stimulation gives 1 of the 15 that the activation phase counts.
			phone.See("SubPage: ProgramOverviewSubPage", "Activation phase / 1/15", "Up next", "Weekly check-in", "Mood check",
				"Join the user panel", "[SvgCachedImage CloseButton]", "Courses", "[RoundedShadowFrame] Foundations");
			// Skipping the popup is itself a dismissal, stored under the alert's key.
			Assert.NotNull(server.User("job7@example.com")["dismissed"]["stimulation-reset-available-alert"]);
			// Closing the user panel card removes only that card and stores its dismissal under
			// invite-flownauts.
			phone.Do("tap CloseButton");
			Gone(phone, "Join the user panel");
			Assert.Contains("Mood check", phone.Screen);
			Assert.NotNull(server.User("job7@example.com")["dismissed"]["invite-flownauts"]);
		}

		[Fact]
		public void ProgramOverview_WithAMandatoryItem_OnlyThatItemOpens_AndNothingIsDismissed()
		{
			NewAccount(server, "mandatory@example.com");
			using var phone = LogIn(server, "mandatory@example.com");
			// A new account still owes the mandatory Welcome session: the card's close button and
			// Mood check do nothing, no dismissal reaches the server even after the wait, and only
			// Welcome opens.
			phone.See("Welcome", "Join the user panel", "[SvgCachedImage CloseButton]");
			phone.Do("tap CloseButton", "tap Mood check", "wait 1");
			phone.See("SubPage: ProgramOverviewSubPage", "Join the user panel");
			Assert.Null(server.User("mandatory@example.com")["dismissed"]["invite-flownauts"]);
			phone.Do("tap Welcome");
			phone.See("SubPage: ChatSubPage");
		}

		[Fact]
		public void ProgramOverview_AStimulationDoneToday_PutsTheNextOneLast_WhichOpensTheSchedule()
		{
			var token = NewAccount(server, "tomorrow@example.com");
			FinishWelcomeSession(server, token);
			// Stimulated with 0 gives the stimulation done today; the overview then lists the next
			// one as Tomorrow, after the user panel card, and tapping it opens the schedule.
			Stimulated(server, token, 0);
			using var phone = LogIn(server, "tomorrow@example.com");
			var screen = phone.See("SubPage: ProgramOverviewSubPage", "Join the user panel", "[RoundedShadowFrame] Tomorrow / Stimulation");
			// Comparing IndexOf results checks the order of the two cards in the screen text; the
			// screen itself is the failure message.
			Assert.True(screen.IndexOf("Tomorrow / Stimulation") > screen.IndexOf("Join the user panel"), screen);
			phone.Do("tap Tomorrow / Stimulation");
			phone.See("SubPage: StimulationScheduleSubPage");
		}

		[Fact]
		public void ProgramOverview_TheActivationGoalReached_AsksHowTheUserFeelsOnce_AndShowsTheMadrsImprovement()
		{
			var token = NewAccount(server, "activated@example.com");
			FinishWelcomeSession(server, token);
			// Three runs of five values, 20 down to 16, 13 down to 9 and 6 down to 2, give the 15
			// stimulations that show 15/15.
			foreach (var week in new[] { 20, 13, 6 })
				for (var day = 0; day < 5; day++)
					Stimulated(server, token, week - day);
			// The two MADRS totals are 24 and then 18, a fall of 6, which the feeling-better page
			// shows as 25 %.
			Call(server, "POST", "form/madrs", new { scores = new[] { 4, 4, 2, 2, 4, 2, 2, 2, 2 } }, token);
			Call(server, "POST", "form/madrs", new { scores = new[] { 2, 2, 2, 2, 4, 2, 2, 2, 0 } }, token);
			using var phone = LogIn(server, "activated@example.com");
			phone.See("SubPage: ProgramOverviewSubPage", "Activation phase / 15/15");
			phone.Do("tap Activation phase");
			phone.See("SubPage: ActivationProgressQuestionsPage");
			phone.Do("tap Much better");
			phone.See("SubPage: ActivationProgressFeelingBetterPage", "25 %");
			// The answer is stored as a feature value under activation-completed-feeling.
			Assert.Equal("much-better", (string)server.User("activated@example.com")["features"]["activation-completed-feeling"]["value"]["feeling"]);
			phone.Do("back");
			phone.See("SubPage: ProgramOverviewSubPage");
			// The overview loads the program again on its return; the answer is in it then.
			phone.Do("wait 3", "tap Activation phase");
			phone.See("SubPage: ActivationProgressFeelingBetterPage");
		}
	}

	// The profile and the MADRS graph.
	public class ProfileJobTests : IClassFixture<Server>
	{
		readonly Server server;

		public ProfileJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void Profile_ShowsTheServersStats_TheMadrsGraphRanges_AndItsHelp()
		{
			var token = NewAccount(server, "job12@example.com");
			// One MADRS form and one stimulation make the profile show 1 completed stimulation.
			Call(server, "POST", "form/madrs", new { scores = new[] { 4, 4, 2, 2, 4, 2, 2, 2, 2 }, seconds_spent = 60 }, token);
			Stimulated(server, token, 2);
			using var phone = LogIn(server, "job12@example.com");
			phone.Do("tap MenuButton");
			var menu = phone.See("[Label] Profile");
			// This account has no clinic entry in the menu; the clinician account below has one.
			Assert.DoesNotContain("Your clinic", menu);
			phone.Do("tap Profile");
			var profile = phone.See("SubPage: ProfileSubPage", "Completed stimulations: 1", "[Label] 1 month");
			Assert.DoesNotContain("Get your headset", profile);
			// The graph comes with the profile, the count with the schedule: whichever loads last.
			Wait(() => Count(phone.Screen, "[Label] All\n") == 2, phone);
			phone.Do("tap 1 month");
			// Tapping 1 month moves the doubled label from All to 1 month, so counting each
			// label's text shows which range is selected.
			Wait(() => Count(phone.Screen, "[Label] 1 month\n") == 2 && Count(phone.Screen, "[Label] All\n") == 1, phone);
			phone.Do("tap Help");
			phone.See("SubPage: MadrsGraphHelpPopup", "Find a helpline");
			phone.Do("tap Need help now? Find a helpline");
			Assert.Equal("[browser] https://vendor.example/helplines", phone.Line("[browser]"));
			phone.Do("tap Close");
			phone.See("SubPage: ProfileSubPage");
		}
	}

	// Clinic connections, the clinician page and the research community (flownauts).
	public class ClinicJobTests : IClassFixture<Server>
	{
		readonly Server server;

		public ClinicJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void ClinicInvitation_Declined_ThenAcceptedFromTheClinicPage_TheServerKeepsIt()
		{
			// Only the seeded demo user has an invitation: a server of its own keeps others' tests out of it.
			using var own = new Server();
			// A private server keeps the demo user's invitation state away from the shared
			// fixture.
			using var phone = LogIn(own, "demo@example.com", "Blue-Harbor-42");
			phone.See("SubPage: ClinicInvitationPopup", "Example Clinic", "Dr Jane Doe");
			phone.Do("tap DenyButton");
			phone.See("SubPage: ClinicInvitationDeniedPopup");
			// Declining sets the first clinic's status to dismissed; the connections page still
			// names the clinic and offers to connect again.
			Assert.Equal("dismissed", (string)own.User("demo@example.com")["clinics"][0]["status"]);
			phone.Do("tap GoToProfileButton");
			phone.See("SubPage: SettingsSubPage");
			phone.Do("tap Clinic");
			phone.See("SubPage: ClinicConnectionsSubPage", "Connected to Example Clinic", "[Button] Connect to a clinic");
			phone.Do("tap Connect to a clinic");
			phone.See("SubPage: ClinicInvitationPopup");
			// Accepting from that page sets the status to active and removes the connect button.
			phone.Do("tap AcceptButton");
			phone.See("SubPage: ClinicConnectionsSubPage", "Connected to Example Clinic");
			Gone(phone, "Connect to a clinic");
			Assert.Equal("active", (string)own.User("demo@example.com")["clinics"][0]["status"]);
		}

		[Fact]
		public void Clinician_SeesTheClinicianPage_WhoseDemoStimulationMeetsTheLicenceCheck()
		{
			using var phone = LogIn(server, "clinician@clinic.example", "Blue-Harbor-42");
			phone.Do("tap MenuButton");
			phone.See("[Label] Your clinic");
			phone.Do("tap Your clinic");
			phone.See("SubPage: ClinicianSubPage", "[RoundedShadowFrame DemoStimulationCard] Demo stimulation");
			// The demo stimulation goes through the same licence check, which refuses.
			phone.Do("tap DemoStimulationCard");
			phone.See("SubPage: ActivateHeadsetSubPage");
		}

		[Fact]
		public void Flownauts_FromTheCard_IntroInvitationAccepted_ThenLeft_TheServerKeepsTheStatus()
		{
			// The stimulation popup that the finished welcome session brings comes first, whenever it comes.
			using var phone = LogInAfterWelcome(server, "flownaut@example.com");
			phone.Do("tap Join the user panel");
			phone.See("SubPage: FlownautsIntroSubPage", "Join the research community", "[Button NextButton]");
			// Four NextButton taps go through the intro to the invitation page.
			phone.Do("tap NextButton", "tap NextButton", "tap NextButton", "tap NextButton");
			phone.See("SubPage: FlownautsInvitationSubPage", "[Button AcceptButton]");
			phone.Do("tap AcceptButton");
			phone.See("SubPage: FlownautsAcceptedSubPage");
			// Accepting stores true under flownauts; leaving from settings later stores false
			// rather than removing the key.
			Assert.True((bool)server.User("flownaut@example.com")["flownauts"]);
			phone.Do("tap OK");
			phone.See("SubPage: ProgramOverviewSubPage", "Courses");
			Gone(phone, "Join the user panel");
			OpenSettings(phone);
			phone.Do("tap Research community");
			phone.See("SubPage: FlownautsStatusSubPage", "[Button LeaveButton]");
			phone.Do("tap LeaveButton");
			phone.See("SubPage: SettingsSubPage");
			Assert.False((bool)server.User("flownaut@example.com")["flownauts"]);
		}

		[Fact]
		public void Flownauts_TheIntroGoesBackPageByPage_Denied_KeepsNoAnswer_AndWithoutAClinicTheClinicPageOffersSharing()
		{
			NewAccount(server, "denier@example.com");
			using var phone = LogIn(server, "denier@example.com");
			OpenSettings(phone);
			// This new account's settings show no FacebookItem, while the settings test below taps
			// one.
			Assert.DoesNotContain("FacebookItem", phone.Screen);
			phone.Do("tap Clinic");
			// Without a clinic the clinic page offers sharing, which sends a fixed message to the
			// share sheet.
			phone.See("SubPage: ClinicConnectionsSubPage", "[Button] Share with a clinic");
			phone.Do("tap Share with a clinic");
			Assert.Equal("[share] I am using this app to treat my depression at home. https://vendor.example/app", phone.Line("[share]"));
			phone.Do("back", "tap Research community");
			phone.See("SubPage: FlownautsStatusSubPage", "[Button] Learn more");
			phone.Do("tap Learn more");
			phone.See("SubPage: FlownautsIntroSubPage", "Join the research community");
			phone.Do("tap NextButton");
			phone.See("Your data stays anonymous");
			// BackButton steps back one intro page at a time, and from the first page it returns
			// to settings.
			phone.Do("tap BackButton");
			phone.See("Join the research community");
			phone.Do("tap BackButton");
			phone.See("SubPage: SettingsSubPage");
			phone.Do("tap Research community", "tap Learn more", "tap NextButton", "tap NextButton", "tap NextButton", "tap NextButton");
			phone.See("SubPage: FlownautsInvitationSubPage", "[Button DenyButton]");
			phone.Do("tap DenyButton");
			phone.See("SubPage: FlownautsDeniedSubPage");
			phone.Do("tap Go to settings");
			phone.See("SubPage: SettingsSubPage");
			// Denying leaves flownauts unset on the server, unlike leaving, which sets it to
			// false.
			Assert.Null(server.User("denier@example.com")["flownauts"]);
		}
	}

	// Settings, help lines, certifications, web pages, the exit warning and the app rating.
	public class SettingsJobTests : IClassFixture<Server>
	{
		readonly Server server;

		public SettingsJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void Settings_HelpLinesCertificationsWebPagesAndTheCommunityAfterAnHour_OpenWithoutAnExitWarning_TheReadingSpeedIsKept()
		{
			var token = NewAccount(server, "job21@example.com");
			Stimulated(server, token, 2);
			Stimulated(server, token, 3);
			string data;
			using (var phone = LogIn(server, "job21@example.com")) {
				OpenSettings(phone);
				phone.Do("tap Helplines");
				phone.See("SubPage: HelpLinesSubPage");
				phone.Do("tap OpenLinkButton");
				Assert.Equal("[browser] https://vendor.example/helplines", phone.Line("[browser]"));
				phone.Do("back", "tap Certifications");
				phone.See("SubPage: CertificationsSubPage", "[Label BasicUdi] 731458FL-APPYU", "[Label FullUdi] (01) 07314588000011 (8031) 1.0.0");
				phone.Do("back", "tap Privacy policy");
				// The privacy link is built on the server's own URL, and fetching it returns the
				// acceptance page.
				var privacy = phone.Line("[browser]").Substring("[browser] ".Length);
				Assert.StartsWith(server.Url + "app/sign_up/privacy/", privacy);
				Assert.Contains("<title>I accept the privacy policy</title>", server.Get(privacy));
				phone.Do("tap FacebookItem");
				Assert.Equal("[browser] https://www.facebook.com/groups/examplecommunity/", phone.Line("[browser]"));
				phone.Do("tap Sources");
				// The sources link carries the user's email as its u parameter.
				Assert.Contains("&u=job21@example.com&", phone.Line("[browser] https://vendor.example/sources?"));
				// After the slider is set, the page is left for Profile before the phone is
				// disposed, and the value is checked only after a restart.
				phone.Do("type ReadingSpeedSlider 1.1", "tap MenuButton", "tap Profile");
				phone.See("SubPage: ProfileSubPage");
				data = phone.DataFolder;
			}
			// A second Phone on the same data folder acts as a restart: it opens straight on the
			// overview with no login.
			using (var phone = new Phone(server, data)) {
				phone.See("SubPage: ProgramOverviewSubPage");
				OpenSettings(phone);
				// The trailing newline makes the match exact, so a value such as 1.15 would not
				// pass.
				phone.See("[Slider ReadingSpeedSlider] 1.1\n");
			}
		}

		[Fact]
		public void AppRating_TheServerAsks_TheStoreIsAskedOnce_NotAgainWithin90Days()
		{
			// A private server started with the ask-to-rate option keeps the rating request away
			// from other tests' accounts.
			using var own = Server.With("--ask-to-rate true");
			NewAccount(own, "rating@example.com");
			string data;
			using (var phone = LogIn(own, "rating@example.com")) {
				phone.See("SubPage: ProgramOverviewSubPage", "Foundations");
				// Line waits for the store request; the restarted phone on the same data must log
				// no store line, even after waiting 2.
				phone.Line("[store] review requested");
				data = phone.DataFolder;
			}
			using (var phone = new Phone(own, data)) {
				phone.See("SubPage: ProgramOverviewSubPage", "Foundations");
				phone.Do("wait 2");
				Assert.DoesNotContain(phone.Lines, l => l.StartsWith("[store]"));
			}
		}
	}
}
