// The API client's error mapping against the replacement server, UserManager's result mapping on top of it, ResponseCacher's cache rules and the firmware download's check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Headset;
using ElraVo.Managers;
using ElraVo.Models;
using Xunit;
using static ElraVo.Tests.TestHost;

namespace ElraVo.Tests
{
	/// <summary>
	/// Tests in one xUnit collection don't run in parallel with each other, and every test here
	/// acts on the one static App.AppManager with its login, client and schedule cache.
	/// </summary>
	[Collection("Rules")]
	public class ApiTests
	{
		static UserManager Users => App.AppManager.UserManager;

		/// <summary>
		/// Registers an address made unique by eight hex digits of a new GUID, then returns
		/// Client(email) for that address.
		/// </summary>
		static async Task<MainApiClient> NewClient()
		{
			await Start();
			var email = $"client-{Guid.NewGuid().ToString("N")[..8]}@example.com";
			await (await Client()).Register(email, Password, "en");
			return await Client(email);
		}

		[Fact]
		public async Task Unauthorized_RaisesBothErrorEventsThenThrows()
		{
			await Start();
			var client = await Client();
			RequestException requestError = null;
			UnauthorizedException unauthorized = null;
			client.ApiRequestError += e => requestError = e;
			client.UnauthorizedError += e => unauthorized = e;

			// The very exception object that is thrown must first have reached both
			// ApiRequestError and UnauthorizedError.
			var thrown = await Assert.ThrowsAsync<UnauthorizedException>(() => client.GetUserInfo());

			Assert.Same(thrown, requestError);
			Assert.Same(thrown, unauthorized);
		}

		[Fact]
		public async Task NoServer_IsANetworkException()
		{
			// A failed connection must surface as NetworkException and must not raise
			// ApiRequestError.
			var client = new MainApiClient(ClosedUrl() + "api/");
			var raised = false;
			client.ApiRequestError += e => raised = true;

			await Assert.ThrowsAsync<NetworkException>(() => client.GetSchedule());
			Assert.False(raised);
		}

		[Fact]
		public async Task ThrottledFailingOrInMaintenance_GetTheirOwnExceptionsAndResults()
		{
			await Start();
			var url = ClosedUrl();
			// The listener answers each request with whatever status holds at that moment, so
			// setting status between the calls below chooses the next answer.
			using var server = new HttpListener();
			server.Prefixes.Add(url);
			server.Start();
			var status = HttpStatusCode.TooManyRequests;
			_ = Task.Run(async () => {
				while (server.IsListening) {
					var context = await server.GetContextAsync();
					context.Response.StatusCode = (int)status;
					context.Response.Close();
				}
			});
			// Its own UserManager, so the shared one stays on the real server.
			var users = NewUserManager(url);

			// The mapping: 429 gives TooManyRequestsError, 500 gives ServerFailure, and 503 gives
			// MaintenanceMode, or MaintenanceModeException from the bare client.
			Assert.Equal(LoginUserResult.TooManyRequestsError, await users.LoginUser("someone@example.com", Password));
			status = HttpStatusCode.InternalServerError;
			Assert.Equal(RegisterUserResult.ServerFailure, await users.RegisterUser("someone@example.com", Password));
			status = HttpStatusCode.ServiceUnavailable;
			Assert.Equal(LoginUserResult.MaintenanceMode, await users.LoginUser("someone@example.com", Password));
			await Assert.ThrowsAsync<MaintenanceModeException>(() => new MainApiClient(url + "api/").GetSchedule());
		}

		[Fact]
		public async Task InvitationAnswer_Refused_IsALicenseInvitationException()
		{
			var client = await NewClient();

			// The brand-new account holds no invitation, so the server's refusal is expected to
			// carry no-invitation and the accept action.
			var refused = await Assert.ThrowsAsync<LicenseInvitationException>(() => client.RespondToLicenseMemberInvitation("owner@example.com", true, false));

			Assert.Equal("no-invitation", refused.ErrorCode);
			Assert.Equal("accept", refused.ErrorMeta.Action);
		}

		[Fact]
		public async Task LoginUser_MapsTheAnswerAndKeepsTheSession()
		{
			var email = await NewUser();
			UserModel loggedIn = null;
			UserManager.UserUserLogInEventHandler onLogin = user => loggedIn = user;

			await OnMain(async () => {
				// Logging out first makes the wrong-password attempt start from no session, so
				// IsLoggedIn being false shows that the failed login kept none.
				Users.LogoutUser();
				Assert.Equal(LoginUserResult.Failure, await Users.LoginUser(email, "wrong-password"));
				Assert.False(Users.IsLoggedIn);
				Users.UserLogin += onLogin;
				// The upper-cased address must still log in, and the handler, attached only around
				// this call, receives the user whose Email is the lower-case address.
				Assert.Equal(LoginUserResult.Success, await Users.LoginUser(email.ToUpper(), Password));
				Users.UserLogin -= onLogin;
			});
			Assert.Equal(email, loggedIn?.Email);

			// A second UserManager on the same server stands for the next app start: Init must
			// restore the kept session with the same user id.
			var atNextStart = NewUserManager(ApiUrl);
			Assert.True(await atNextStart.Init());
			Assert.True(atNextStart.IsLoggedIn);
			Assert.Equal(loggedIn.Id, atNextStart.CurrentUser.Id);

			Assert.Equal(LoginUserResult.NetworkError, await NewUserManager(ClosedUrl()).LoginUser(email, Password));
		}

		/// <summary>
		/// Shares the app's Headset and TrackingManager but gets its own MainApiClient on url +
		/// "api/".
		/// </summary>
		static UserManager NewUserManager(string url) =>
			new UserManager(App.AppManager, new MainApiClient(url + "api/"), App.AppManager.Headset, App.AppManager.TrackingManager, "en");

		[Fact]
		public async Task Unauthorized_LogsTheUserOut()
		{
			await NewUser();
			UserModel loggedOut = null;
			UserManager.UserLogOutEventHandler onLogout = user => loggedOut = user;
			Users.UserLogOut += onLogout;
			// An unusable token on the shared client makes UpdateUserData fail as unauthorized,
			// and that must log the user out, raise UserLogOut and clear the token.
			App.AppManager.MainApiClient.AuthToken = "expired";

			Assert.False(await OnMain(() => Users.UpdateUserData()));
			// Detached at once so the handler does not outlive this test on the shared
			// UserManager.
			Users.UserLogOut -= onLogout;

			Assert.False(Users.IsLoggedIn);
			Assert.NotNull(loggedOut);
			Assert.Null(App.AppManager.MainApiClient.AuthToken);
		}

		[Fact]
		public async Task ResponseCacher_HandsTheCachedCopyFirstAndTellsWhetherTheAnswerChanged()
		{
			await NewUser();
			Users.CurrentUserSettings.HasAskedAboutCalendar = true;
			var schedule = App.AppManager.ScheduleManager;
			var cached = new List<ScheduleResponseModel>();
			var isUpdated = new List<bool?>();
			var raised = new List<ScheduleResponseModel>();
			// Each load may first hand the cached copy to cached.Add, then pass the updated flag
			// that comes with the server's answer.
			Task Load() => OnMain(() => schedule.Cacher.LoadResponse(cached.Add, (response, updated) => isUpdated.Add(updated)));

			schedule.ScheduleUpdated += raised.Add;
			await Load();
			await Load();
			await OnMain(() => schedule.SaveNextStimulationScheduleItem(DateTimeOffset.Now.AddDays(2), false));
			await Load();
			schedule.ScheduleUpdated -= raised.Add;

			// Three loads give three flags: null on the first, when nothing was cached yet, which
			// is also why cached holds only two entries, then false twice; ScheduleUpdated fires
			// twice, first with no items, then with the one just saved.
			Assert.Equal(new bool?[] { null, false, false }, isUpdated);
			Assert.Equal(2, cached.Count);
			Assert.Equal(2, raised.Count);
			Assert.Empty(raised[0].ScheduleItems);
			Assert.Single(raised[1].ScheduleItems);
		}

		[Fact]
		public async Task ResponseCacher_OnAnErrorKeepsTheCachedCopyAndReportsIt()
		{
			await NewUser();
			await OnMain(() => App.AppManager.ScheduleManager.Cacher.LoadResponse());
			// A second cacher under the same "schedule" key, but on a client that reaches no
			// server, so it finds the copy stored by the line above and then fails.
			var offline = new ResponseCacher<ScheduleResponseModel>(Users, App.AppManager, "schedule",
				() => new MainApiClient(ClosedUrl() + "api/").GetSchedule());
			ScheduleResponseModel cached = null;
			ApiClientException passed = null, raised = null;
			var loaded = false;
			offline.ResponseError += e => raised = e;
			offline.ResponseLoaded += (response, updated) => loaded = true;

			// The cached copy must still be handed over, the NetworkException must reach both the
			// callback and ResponseError, ResponseLoaded must stay silent, and the copy must
			// survive.
			await offline.LoadResponse(response => cached = response, errorCallback: e => passed = e);

			Assert.NotNull(cached);
			Assert.IsType<NetworkException>(passed);
			Assert.Same(passed, raised);
			Assert.False(loaded);
			Assert.NotNull(await offline.LoadCachedResponse());
		}

		[Fact]
		public async Task ResponseCacher_DropsTheUsersCopyAtLogoutAndAfterAnAppUpdate()
		{
			var email = await NewUser();
			var cacher = App.AppManager.ScheduleManager.Cacher;
			await OnMain(() => cacher.LoadResponse());
			Assert.NotNull(await cacher.LoadCachedResponse());

			await OnMain(async () => {
				Users.LogoutUser();
				await Users.LoginUser(email, Password);
			});
			// Any new login, even with the same address, must drop the kept copy; Until waits for
			// that.
			await Until(async () => await cacher.LoadCachedResponse() == null, 5);

			await OnMain(() => cacher.LoadResponse());
			Assert.NotNull(await cacher.LoadCachedResponse());
			// OnAppStarted with these build values must drop the copy too, as after an app update.
			await OnMain(async () => App.AppManager.OnAppStarted(Xamarin.Forms.Device.Android, "app", "2", "1.0"));
			await Until(async () => await cacher.LoadCachedResponse() == null, 5);
		}

		[Fact]
		public async Task FirmwareDownload_IsKeptOnlyWhenItsChecksumMatches()
		{
			var client = await NewClient();
			var firmware = (await client.GetRecoveryFirmware()).FirmwareUpdate;
			var path = Path.Combine(Environment.GetEnvironmentVariable("ELRAVO_DATA"), "firmware.zip");

			await new FirmwareDownloader(client.AuthToken).DownloadFirmware(firmware, path);
			Assert.True(File.Exists(path));

			// The file is deleted first, so the last assertion shows that the failed download left
			// none behind; raising Checksum by one makes it mismatch.
			File.Delete(path);
			firmware.Checksum++;
			await Assert.ThrowsAsync<FirmwareUpdateException>(() => new FirmwareDownloader(client.AuthToken).DownloadFirmware(firmware, path));
			Assert.False(File.Exists(path));
		}
	}
}
