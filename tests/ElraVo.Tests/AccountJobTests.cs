/*
 * Drives the app end to end through its account screens, using a Phone connected to a Server. Do
 * sends the phone commands such as tap, type, enter, answer and back, and See checks for the page,
 * dialog or label lines they should bring up. Results the screen cannot show are read from the
 * server side: a user's stored record through User, the links it mails through MailLink, and its
 * log through Lines. AccountJobTests share one Server fixture across the class. AppVersionJobTests
 * each start their own Server with build numbers passed as options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;
using static ElraVo.Tests.AccountSetup;

namespace ElraVo.Tests
{
	// Onboarding and agreements, confirming the address, logging in and out, resetting the password, deleting the
	// account, and the error paths they rest on, through the start and the server stand-in.
	// Each test has its own accounts: new ones, or a seed account that no other test here uses.
	public class AccountJobTests : IClassFixture<Server>
	{
		/// <summary>
		/// The password of the seed accounts these tests log in to (nolicence@ and clinician@);
		/// AppVersionJobTests type the same literal.
		/// </summary>
		const string Seeded = "Blue-Harbor-42";
		readonly Server server;

		/// <summary>
		/// xUnit builds one Server for the whole class and hands it to every test, so the server's
		/// users and mail carry over from test to test.
		/// </summary>
		public AccountJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void Onboarding_ThenThePrivacyAndTermsAgreements_AreShownAndKeptOnTheServer()
		{
			const string email = "job2@example.com";
			using var phone = new Phone(server);
			phone.See("== Page: StartPage");
			phone.Do("tap CreateAccountButton");
			phone.See("== Page: OnboardingPage", "[Label] Welcome");
			phone.Do("tap Next");
			phone.See("[Label] Brain stimulation");
			// Going back from the second slide must return to Welcome, which is why two Next taps
			// follow to reach the third slide.
			phone.Do("back");
			phone.See("== Page: OnboardingPage", "[Label] Welcome");
			phone.Do("tap Next", "tap Next");
			phone.See("[Label] Therapy program");
			phone.Do("tap Next");
			phone.See("== Page: CreateAccountPage");
			phone.Do("type EmailEntry " + email, "type PasswordEntry Quiet-River-77", "tap SignUpButton");
			phone.See("== Page: ConfirmEmailPage");
			// The program's mandatory first session keeps the stimulation button shut: it is done here as setup.
			FinishWelcomeSession(server, (string)server.User(email)["token"]);

			// Following the mailed link confirms the address on the server, and the open
			// ConfirmEmailPage moves on to the privacy agreement with no tap on the phone.
			server.Get(server.MailLink(email));
			phone.See("== Page: PrivacyAgreementPage", "[Label CheckBoxLabel] I accept the privacy policy", "[Button NextButton] Next (disabled)");
			phone.Do("tap CheckBoxLabel", "tap NextButton");
			phone.See("== Page: MainPage");
			// Only privacy is approved at this point; the terms of use are recorded later, on the
			// way to the first stimulation.
			Assert.True((bool)server.User(email)["privacy_approved"]);
			Assert.False((bool)server.User(email)["terms_of_use_approved"]);

			// The popup appears by itself after MainPage opens; TouchArea then starts the
			// stimulation path.
			phone.See("SubPage: StimulationEnabledPopup");
			phone.Do("tap OK", "tap TouchArea");
			phone.See("SubPage: HeadsetInformationBeforeStimulationSubPage");
			phone.Do("tap Start stimulating");
			phone.See("SubPage: PrecautionsAgreementSubPage", "[Button NextButton] Continue (disabled)");
			// Each agreement page keeps NextButton disabled until its checkbox is tapped, so
			// checking the box has to come first.
			phone.Do("tap AcceptPolicyCheckBox", "tap NextButton");
			phone.See("SubPage: WarningsAgreementSubPage", "[Button NextButton] I agree (disabled)");
			phone.Do("tap AcceptPolicyCheckBox", "tap NextButton");
			phone.See("SubPage: PrepareHeadsetChatActivitySubPage");
			// The terms are stored only after both the precautions and the warnings have been
			// accepted.
			Assert.True((bool)server.User(email)["terms_of_use_approved"]);
		}

		[Fact]
		public void ConfirmEmail_ResendSendsAnotherMail_AndFollowingTheLinkMovesThePageOn()
		{
			const string email = "job4@example.com";
			// The account is made directly on the server, so the phone starts at login with an
			// address that is not yet confirmed.
			Call(server, "POST", "register", new { email, password = Password });
			using var phone = new Phone(server);
			LogIn(phone, email, Password);
			phone.See("== Page: ConfirmEmailPage", email);
			phone.Do("tap ResendEmailButton");
			phone.See("== Dialog: E-mail sent");
			// Registration sent one confirmation mail and the resend a second, so the count must
			// reach 2. It is polled for up to 10000 ms because the mail line may be logged after
			// the dialog is already shown.
			Assert.True(SpinWait.SpinUntil(() => server.Lines.Count(l => l.StartsWith($"[mail] to={email} confirm=")) == 2, 10000));
			phone.Do("answer Close");

			server.Get(server.MailLink(email));
			phone.See("== Page: PrivacyAgreementPage");
			Assert.True((bool)server.User(email)["is_email_confirmed"]);
		}

		[Fact]
		public void LogIn_WrongPasswordIsRefused_ResetPasswordSetsANewOne_LogOutEndsTheSession()
		{
			const string email = "staff@mail-one.example";
			string data;
			using (var phone = new Phone(server)) {
				LogIn(phone, email, "Wrong-Pass-1");
				phone.See("== Dialog: Login failed / Please check your e-mail address and password.");
				// ForgotPasswordLabel uses the address still in EmailEntry, which is why the reset
				// mail goes to this account.
				phone.Do("answer Close", "tap ForgotPasswordLabel");
				phone.See("== Dialog: Reset password / We have sent a link to reset your password to " + email);
				phone.Do("answer Close");

				// Posts the new password to the mailed reset link as a form; the "Password
				// changed" reply shows that the server accepted it.
				using var set = new HttpClient().Send(new HttpRequestMessage(HttpMethod.Post, server.MailLink(email, "reset")) {
					Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["password"] = "New-Garden-55" })
				});
				Assert.Contains("Password changed", new StreamReader(set.Content.ReadAsStream()).ReadToEnd());
				// The login page is still open with the address filled in, so only the password is
				// typed again.
				phone.Do("type PasswordEntry New-Garden-55", "tap LoginButton");
				phone.See("== Page: MainPage");

				phone.Do("tap MenuButton", "tap Settings");
				phone.See("SubPage: SettingsSubPage", "Logged in as " + email);
				phone.Do("tap LogOutItem");
				phone.See("== Page: StartPage");
				// The data folder is kept so that a second Phone can start from the same stored
				// state.
				data = phone.DataFolder;
			}
			// Starting on StartPage with the kept data shows that logging out also cleared the
			// stored session.
			using (var phone = new Phone(server, data))
				phone.See("== Page: StartPage");
		}

		[Fact]
		public void DeleteAccount_AsksThePassword_RefusesAWrongOne_AndTheRightOneRemovesTheAccount()
		{
			const string email = "nolicence@example.com";
			using var phone = new Phone(server);
			LogIn(phone, email, Seeded);
			OpenDeleteAccount(phone);
			// A typed password is what enables DeleteButton, which OpenDeleteAccount saw disabled.
			phone.Do("type PasswordEntry Wrong-Pass-1", "tap DeleteButton");
			phone.See("== Dialog: Wrong password / The password is not correct. Please try again.");
			// The wrong password leaves the account on the server.
			Assert.NotNull(server.User(email));

			phone.Do("answer 1", "type PasswordEntry " + Seeded, "tap DeleteButton");
			phone.See("== Dialog: Account deleted");
			phone.Do("answer 1");
			phone.See("== Page: StartPage");
			Assert.Null(server.User(email));
		}

		// The server refuses with a reason (409, deletion-blocked): the app tells that reason, not the generic error.
		[Fact]
		public void DeleteAccount_OfAClinician_IsRefusedWithItsReason()
		{
			const string email = "clinician@clinic.example";
			using var phone = new Phone(server);
			LogIn(phone, email, Seeded);
			OpenDeleteAccount(phone);
			phone.Do("type PasswordEntry " + Seeded, "tap DeleteButton");
			phone.See("== Dialog: Something went wrong / A clinician account can't be deleted in the app.");
			// The refusal leaves the clinician's account in place.
			Assert.NotNull(server.User(email));
		}

		// Creating an account: what the page checks itself and each refusal of the server, each with its own message;
		// none of them makes an account.
		[Fact]
		public void CreateAccount_WithAnEmptyOrInvalidFieldOrATakenAddress_TellsWhyAndMakesNoAccount()
		{
			using var phone = new Phone(server);
			phone.See("== Page: StartPage");
			// The three Next taps pass the three onboarding slides.
			phone.Do("tap CreateAccountButton", "tap Next", "tap Next", "tap Next");
			phone.See("== Page: CreateAccountPage");
			// Cases run in order and build on what is already typed. The first leaves a valid
			// password in place for the next ones. The fifth replaces that password with a common
			// one. The last types "Short-1", 7 characters, one under the minimum of 8, and submits
			// with enter from the password field instead of SignUpButton.
			var cases = new (string Commands, string Dialog)[] {
				("type PasswordEntry Quiet-River-77|tap SignUpButton", "== Dialog: E-mail missing"),
				("type EmailEntry not-an-address|tap SignUpButton", "== Dialog: Wrong e-mail address"),
				("type EmailEntry demo@example.com|tap SignUpButton", "== Dialog: Sign-up failed / This e-mail address is already in use."),
				("type EmailEntry job3@blocked.example|tap SignUpButton", "== Dialog: Sign-up failed / This e-mail address can't be used."),
				("type EmailEntry job3common@example.com|type PasswordEntry password1|tap SignUpButton", "== Dialog: Wrong password / This password is too common."),
				("type PasswordEntry Short-1|enter PasswordEntry", "== Dialog: Wrong password / The password must have at least 8 characters."),
			};
			// Each commands string is split on '|' into separate commands, and every dialog is
			// closed before the next case.
			foreach (var (commands, dialog) in cases) {
				phone.Do(commands.Split('|'));
				phone.See(dialog);
				phone.Do("answer Close");
			}
			Assert.Null(server.User("job3common@example.com"));
			Assert.Null(server.User("job3@blocked.example"));
			Assert.Single(server.State["users"]!.AsArray(), u => (string)u!["email"] == "demo@example.com");
		}

		// The reset link's address is checked on the phone; a server that cannot be reached gives the network message,
		// not the one for a wrong password.
		[Fact]
		public void LogIn_AnAddressForTheResetIsCheckedOnThePhone_AndALostServerGivesTheNetworkMessage()
		{
			// A server of this test's own, because it is disposed midway and the shared fixture
			// must stay up for the other tests.
			using var gone = new Server();
			using var phone = new Phone(gone);
			phone.See("== Page: StartPage");
			phone.Do("tap LoginButton", "tap ForgotPasswordLabel");
			phone.See("== Dialog: E-mail missing");
			phone.Do("answer Close", "type EmailEntry not-an-address", "tap ForgotPasswordLabel");
			phone.See("== Dialog: Wrong e-mail address");
			phone.Do("answer Close");

			// With the server gone, no request from the phone gets an answer; login and reset must
			// both show the network dialog.
			gone.Dispose();
			phone.Do("type EmailEntry demo@example.com", "type PasswordEntry " + Seeded, "tap LoginButton");
			phone.See("== Dialog: No connection / Please check your internet connection and try again.");
			phone.Do("answer Close", "tap ForgotPasswordLabel");
			phone.See("== Dialog: No connection");
		}

		/// <summary>
		/// Opens LoginPage from StartPage and submits the address and password; it checks nothing
		/// afterward, so each caller looks for what the submission brings up.
		/// </summary>
		static void LogIn(Phone phone, string email, string password)
		{
			phone.See("== Page: StartPage");
			phone.Do("tap LoginButton");
			phone.See("== Page: LoginPage");
			phone.Do("type EmailEntry " + email, "type PasswordEntry " + password, "tap LoginButton");
		}

		/// <summary>
		/// Goes from MainPage through the menu to the delete page and checks that its button starts
		/// disabled before any password is typed.
		/// </summary>
		static void OpenDeleteAccount(Phone phone)
		{
			phone.See("== Page: MainPage");
			phone.Do("tap MenuButton", "tap Settings");
			phone.See("SubPage: SettingsSubPage");
			phone.Do("tap Delete account");
			phone.See("SubPage: DeleteAccountSubPage", "[Button DeleteButton] Delete account (disabled)");
		}
	}

	// The app registers its instance with its push token at login, and the server's version check brings
	// up the update dialog; a forced update keeps coming back.
	public class AppVersionJobTests
	{
		[Fact]
		public void LogIn_RegistersTheInstanceWithItsPushToken_AndANewerBuildOffersTheUpdate()
		{
			// The server reports build 5 as the latest; this test expects that to be newer than
			// the app's own build, so login brings up the optional update.
			using var server = Server.With("--latest-build 5");
			using var phone = new Phone(server);
			phone.See("== Page: StartPage");
			phone.Do("tap LoginButton", "type EmailEntry nolicence@example.com", "type PasswordEntry Blue-Harbor-42", "tap LoginButton");
			phone.See("== Page: MainPage", "== Dialog: Update available", "buttons: Update | Not now");
			// Login registers exactly one app instance for the account, marked Android, with a
			// non-empty FCM push token.
			var instance = Assert.Single(server.User("nolicence@example.com")["app_instances"]!.AsArray());
			Assert.Equal("Android", (string)instance!["platform"]);
			Assert.False(string.IsNullOrEmpty((string)instance["fcm_token"]));

			phone.Do("answer Update");
			Assert.Equal("[launcher] https://vendor.example/app", phone.Line("[launcher]"));
		}

		[Fact]
		public void ABuildBelowTheMinimum_MustBeUpdated_TheDialogComesBack()
		{
			// With the minimum also at 5, the dialog offers only Update, with no way to dismiss
			// it.
			using var server = Server.With("--latest-build 5 --min-build 5");
			using var phone = new Phone(server);
			phone.See("== Page: StartPage");
			phone.Do("tap LoginButton", "type EmailEntry nolicence@example.com", "type PasswordEntry Blue-Harbor-42", "tap LoginButton");
			phone.See("== Dialog: Update required", "buttons: Update");
			phone.Do("answer Update");
			phone.Line("[launcher] https://vendor.example/app");
			// The dialog has come back after the first Update, so it can be answered a second time
			// and the link opens again.
			phone.Do("answer Update");
			phone.Line("[launcher] https://vendor.example/app");
		}
	}
}
