/*
 * Drives the app through a Phone on the shared Server by scripted taps and typing, checks the
 * screen, then opens a second Phone on the same data folder to see which page a restart shows.
 */
using Xunit;

namespace ElraVo.Tests
{
	// The start and creating an account, through the start program and the server stand-in.
	public class StartJobTests : IClassFixture<Server>
	{
		/// <summary>
		/// xUnit makes one Server for the whole class, so accounts made in one test stay on it.
		/// </summary>
		readonly Server server;

		public StartJobTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void Start_ShowsTheStartPageLoggedOut_TheMainPageLoggedIn()
		{
			string data;
			using (var phone = new Phone(server)) {
				phone.See("== Page: StartPage", "[Button LoginButton]");
				phone.Do("tap LoginButton", "type EmailEntry demo@example.com", "type PasswordEntry Blue-Harbor-42", "tap LoginButton");
				phone.See("== Page: MainPage");
				data = phone.DataFolder;
			}
			// Reopening on the kept data folder shows MainPage, so the login outlived the restart.
			using (var phone = new Phone(server, data))
				phone.See("== Page: MainPage");
		}

		[Fact]
		public void CreateAccount_WithNewDetails_ReachesConfirmEmail_AndTheServerKeepsTheAccount()
		{
			string data;
			using (var phone = new Phone(server)) {
				phone.See("== Page: StartPage");
				phone.Do("tap CreateAccountButton", "tap Next", "tap Next", "tap Next");
				// Sign-up stays disabled until an email and a password are typed.
				phone.See("== Page: CreateAccountPage", "[Button SignUpButton] Create account (disabled)");
				phone.Do("type EmailEntry job3@example.com", "type PasswordEntry Quiet-River-77", "tap SignUpButton");
				phone.See("== Page: ConfirmEmailPage", "job3@example.com");
				Assert.False((bool)server.User("job3@example.com")["is_email_confirmed"]);
				data = phone.DataFolder;
			}
			// The unconfirmed account is remembered across a restart.
			using (var phone = new Phone(server, data))
				phone.See("== Page: ConfirmEmailPage");
		}
	}
}
