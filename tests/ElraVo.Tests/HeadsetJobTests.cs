/*
 * Drives the app with a Phone that taps by visible text or element name and checks the rendered
 * screen, and checks the user records the server keeps. Accounts come from AccountSetup:
 * LogInAfterWelcome gives a user past the welcome session, and StimulationOpen builds one from the
 * pairs each test passes and returns the email to log in with.
 */
using System;
using System.Linq;
using Xunit;
using static ElraVo.Tests.AccountSetup;

namespace ElraVo.Tests
{
	// The stimulation button, the stimulation schedule, headset information, the headset account and the debug menu,
	// through the start program and the server stand-in, whose licence part always refuses.
	public class HeadsetJobTests : IClassFixture<Server>
	{
		/// <summary>
		/// IClassFixture shares one server among all tests in the class, so accounts from one test
		/// stay on it; each test therefore uses an email of its own.
		/// </summary>
		readonly Server server;

		public HeadsetJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void StimulationButton_AfterTheIntro_ConnectsTheMockHeadset_AndTheLicenceRefusalOpensActivateHeadset()
		{
			using var phone = LogInAfterWelcome(server, "job15@example.com");
			phone.Do("tap Getting started with stimulation");
			phone.See("SubPage: StimulationIntroSubPage1");
			phone.Do("tap Start", "tap Next", "tap Next");
			phone.See("SubPage: StimulationIntroSubPage6");
			phone.Do("tap Done");
			phone.See("SubPage: ProgramOverviewSubPage");
			phone.Do("tap TouchArea");
			phone.See("SubPage: PrepareHeadsetChatActivitySubPage");
			// Two NextButton taps pass the preparation chat and turn the button into Connect; the
			// third tap connects, meets the licence refusal and opens the activation page with its
			// code entry.
			phone.Do("tap NextButton", "tap NextButton");
			phone.See("[Button NextButton] Connect");
			phone.Do("tap NextButton");
			phone.See("SubPage: ActivateHeadsetSubPage", "[Entry ActivationCodeEntry]");
		}

		[Fact]
		public void StimulationButton_BeforeTheWelcomeSession_OrAfterTodaysStimulation_SaysWhyItCannot()
		{
			// NewAccount alone leaves the welcome session unfinished, which is the first refusal.
			// The second account, made with the pair (0, 1800), is the already-stimulated-today
			// case, which gets a dialog naming the next planned day.
			NewAccount(server, "job15early@example.com");
			// The first phone is disposed before the second logs in, so the two sessions never
			// overlap.
			using (var phone = LogIn(server, "job15early@example.com")) {
				phone.Do("tap TouchArea");
				phone.See("== Dialog: Finish your session first");
			}
			using (var phone = LogIn(server, StimulationOpen(server, "job15today@example.com", (0, 1800)))) {
				phone.Do("tap TouchArea");
				phone.See("== Dialog: Can't stimulate now / Your next stimulation is planned for Tomorrow.");
			}
		}

		[Fact]
		public void StimulationButton_AfterThreeSessions_TheShortPreparationConnectsAtOnce_AndMeetsTheLicenceRefusal()
		{
			// With three earlier stimulations the short preparation page appears and moves on to
			// the activation page with no tap between the two checks.
			using var phone = LogIn(server, StimulationOpen(server, "job15short@example.com", (1, 1800), (2, 1800), (3, 1800)));
			phone.Do("tap TouchArea");
			phone.See("SubPage: PrepareHeadsetSimpleSubPage");
			phone.See("SubPage: ActivateHeadsetSubPage");
		}

		[Fact]
		public void ResetAvailable_PopupSkipped_ThenTheSchedulePageResetsTheSchedule()
		{
			// The reset popup appears at login. Skipping it still stores a dismissal on the
			// server, and the reset is then made from the schedule page's guide.
			var email = StimulationOpen(server, "job17reset@example.com", (12, 1800));
			using var phone = LogIn(server, email);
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
			// Confirming in the first dialog brings a second dialog that has only Close, and the
			// server then holds exactly one reset.
			phone.Do("answer 1");
			phone.See("== Dialog:", "buttons: Close");
			Assert.Single(server.User(email)["resets"].AsArray());
		}

		[Fact]
		public void ResetAvailable_PopupReset_ResetsTheScheduleOnTheServer()
		{
			var email = StimulationOpen(server, "job15reset@example.com", (9, 1800));
			using var phone = LogIn(server, email);
			phone.See("SubPage: StimulationResetAvailablePopup");
			phone.Do("tap ResetButton");
			phone.See("SubPage: StimulationResetAvailableAcceptedPopup");
			// Accepting in the popup resets at once: the server already holds one reset before OK
			// is tapped.
			Assert.Single(server.User(email)["resets"].AsArray());
			phone.Do("tap OK");
			phone.See("SubPage: ProgramOverviewSubPage");
		}

		[Fact]
		public void StimulationSchedule_WithoutStimulations_ShowsHeadsetInformation_ThenTheWeeks()
		{
			using var phone = LogInAfterWelcome(server, "job17@example.com");
			phone.Do("tap MenuButton", "tap Stimulation schedule");
			// With no stimulations, the schedule menu item shows headset information first; its
			// reviews link only opens the browser, which the logged browser line shows.
			phone.See("SubPage: HeadsetInformationSubPage");
			phone.Do("tap Hear from our users");
			Assert.Contains("reviews", phone.Line("[browser] "));
			phone.Do("tap I already have a headset");
			phone.See("SubPage: StimulationScheduleSubPage", "Week 1", "Week 8");
			phone.Do("tap Guide");
			// With nothing done yet, the guide shows the reset button disabled.
			phone.See("[Button] Reset schedule (disabled)");
		}

		[Fact]
		public void HeadsetAccount_RefusesTheActivationCode_AndResendsTheCode()
		{
			var email = "job19@example.com";
			using var phone = LogInAfterWelcome(server, email);
			phone.Do("tap MenuButton", "tap Settings");
			phone.See("SubPage: SettingsSubPage");
			phone.Do("tap Headset account");
			phone.See("SubPage: InactiveHeadsetAccountSubPage");
			// The code is refused. The resend form then requires both email entries to match, and
			// after a send it returns to the account page with the email on it.
			phone.Do("type ActivationCodeEntry abc123", "tap Activate");
			phone.See("The activation code is not valid");
			phone.Do("tap Send me the code again");
			phone.See("SubPage: ResendActivationCodeSubPage");
			phone.Do("type Email1Entry " + email, "type Email2Entry other@example.com", "tap SendButton");
			phone.See("SubPage: ResendActivationCodeSubPage", "don't match");
			phone.Do("type Email2Entry " + email, "tap SendButton");
			phone.See("SubPage: InactiveHeadsetAccountSubPage", email);
			// The single refused code leaves one activation attempt on the server.
			Assert.Single(server.User(email)["activation_attempts"].AsArray());
		}

		[Fact]
		public void ActivationCode_FifthRefusal_SaysTooManyAttempts_AndGoesHome()
		{
			var email = "job19attempts@example.com";
			using var phone = LogInAfterWelcome(server, email);
			phone.Do("tap MenuButton", "tap Settings", "tap Headset account");
			phone.See("SubPage: InactiveHeadsetAccountSubPage");
			// Four refusals show only the plain error; the fifth opens a dialog mentioning 24, and
			// answering it returns to settings.
			for (var i = 0; i < 4; i++)
				phone.Do("type ActivationCodeEntry code" + i + "xx", "tap Activate");
			phone.See("The activation code is not valid");
			phone.Do("type ActivationCodeEntry code4xx", "tap Activate");
			phone.See("== Dialog:", "24");
			phone.Do("answer 1");
			phone.See("SubPage: SettingsSubPage");
		}

		[Fact]
		public void DebugMenu_FromTheSlogan_StimulatesAndShamsWithoutTheServer_AndOpensItsPages()
		{
			// No login is needed: five taps on the start page's slogan open the debug menu.
			using var phone = new Phone(server);
			phone.See("== Page: StartPage");
			phone.Do(Enumerable.Repeat("tap Treatment for depression at home", 5).ToArray());
			phone.See("== Page: DebugMenuPage");
			phone.Do("tap StimulateButton");
			phone.See("== Page: HeadsetScanningPage", "ABC (rssi: -50)");
			phone.Do("tap ABC (rssi: -50)");
			// Stimulate and sham differ in the target current after the slash: 2000 for
			// stimulation, 1000 for sham.
			phone.See("[Label StatusLabel] UserDetected", "Serial number: 000000", "Actual Current: 0/2000");
			phone.Do("tap StartButton");
			phone.See("[Label StatusLabel] RampUp");
			phone.Do("tap PauseButton");
			// Pausing during ramp-up moves the status to RampDown.
			phone.See("[Label StatusLabel] RampDown");
			phone.Do("back", "back", "tap ShamButton");
			phone.See("== Page: HeadsetScanningPage", "ABC (rssi: -50)");
			phone.Do("tap ABC (rssi: -50)");
			phone.See("[Label StatusLabel] UserDetected", "/1000");
			phone.Do("tap StartButton");
			phone.See("[Label StatusLabel] RampUp", "Actual Current: 0/1000");
			phone.Do("back", "back", "tap FirmwareUpdateButton");
			// The firmware update ends in an error dialog while the page stays on the debug menu.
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
