// The stimulation session rules behind the licence gate: the session is made as MainPage makes it before the headset's init, and is begun on a headset the test prepares, never through an init.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElraVo.Headset;
using ElraVo.Managers;
using Plugin.LocalNotification;
using Xunit;
using static ElraVo.Tests.TestHost;
using State = ElraVo.StimulationSessionState;

namespace ElraVo.Tests
{
	/// <summary>
	/// Tests in one xUnit collection run one after another, which these need because each of them
	/// drives the single App.AppManager and its one headset.
	/// </summary>
	[Collection("Rules")]
	public class SessionTests : IAsyncLifetime
	{
		static AppManager Manager => App.AppManager;

		static UserSettings Settings => Manager.UserManager.CurrentUserSettings;

		public Task InitializeAsync() => Task.CompletedTask;

		/// <summary>The other tests in the app find no session running and the headset disconnected.</summary>
		public Task DisposeAsync() => Settle();

		/// <summary>
		/// Leaves no running session and a disconnected headset; it runs after each test and at the
		/// start of NewSession, so a test begins clean even after an earlier one stopped
		/// mid-session.
		/// </summary>
		static async Task Settle()
		{
			// The comparison with true makes a missing session (null before any was made) count as
			// not running.
			if (Manager.CurrentStimulationSession?.IsRunning == true) {
				// An aborted session disconnects the headset once it is taken off, up to 1.5 s later.
				await OnMain(async () => Manager.InitNewStimulationSession());
				// Two seconds covers that delayed disconnect, so it lands here and not inside the
				// next test.
				await Task.Delay(2000);
			}
			// The headset is disconnected whether or not a session was running.
			await OnMain(() => Manager.Headset.Disconnect());
		}

		/// <summary>A new user with the given seconds stimulated today, the app's headset connected and worn, and a new session.</summary>
		static async Task<(StimulationSessionController, List<State>)> NewSession(double stimulatedToday = 0)
		{
			await Start();
			// Settle comes before NewUser because logging out throws UserIsStimulatingException
			// while a session stimulates, as the first test asserts.
			await Settle();
			var headset = (MockHeadset)Manager.Headset;
			await NewUser();
			// Today's date makes stimulatedToday count; a date from yesterday would give a full
			// 1800 s again, as NewSession_StartsFromTodaysStimulatedTimeOnly shows.
			Settings.LastStimulationDateTime = System.DateTimeOffset.Now;
			Settings.StimulatedSecondsToday = stimulatedToday;
			await HeadsetTests.Connected(headset);
			await HeadsetTests.WalkToUser(headset);
			// The session is made after the settings are set, so SecondsLeft is 1800 minus
			// stimulatedToday, e.g. 3 s for 1797.
			await OnMain(async () => Manager.InitNewStimulationSession());
			var states = new List<State>();
			// The handler is attached after the session is made, so the list records only changes
			// from the test's Start onward.
			Manager.CurrentStimulationSession.StateChanged += (sender, state) => states.Add(state);
			return (Manager.CurrentStimulationSession, states);
		}

		/// <summary>
		/// Logs a fresh client in as the account and reads the profile's StimulatedTime; if the
		/// login fails, client.Result throws and the returned task faults.
		/// </summary>
		static Task<int> ServerStimulatedTime(string email) =>
			Client(email).ContinueWith(async client => (await client.Result.GetUserProfile()).StimulatedTime).Unwrap();

		[Fact]
		public async Task Pause_CountsTheSegmentAndSendsItsEvent_ThenANewSessionAbortsTheResumedOne()
		{
			var (session, states) = await NewSession();
			var email = Manager.UserManager.CurrentUser.Email;

			await OnMain(() => session.Start());
			await Until(() => session.State == State.RampingUp, 5);
			Assert.NotNull(Settings.CurrentStimulationEventBackup);
			Assert.Throws<UserIsStimulatingException>(() => Manager.UserManager.LogoutUser());
			await Task.Delay(3000);

			await OnMain(() => session.PauseStimulation());
			await Until(() => session.State == State.Paused, BaseHeadset.RAMP_DOWN_TIME + 5);
			Assert.Equal(new[] { State.RampingUp, State.RampingDown, State.Paused }, states);
			// Between 3 and 10 s were counted: the 3 s wait plus the ramp-up and pause delays.
			Assert.InRange(session.SecondsLeft, 1790, 1797);
			Assert.Equal(0, Manager.Headset.GetStimulationDuration());
			// The locally kept total grows by exactly the seconds the session used, within half a
			// second.
			Assert.Equal(1800 - session.SecondsLeft, Settings.StimulatedSecondsToday, 0.5);
			await Until(async () => await ServerStimulatedTime(email) >= 3, 5);

			// The headset must detect the user again before the session can start once more.
			await Until(() => Manager.Headset.StimulationStatus == HeadsetStimulationStatus.UserDetected, 5);
			await OnMain(() => session.Start());
			await Until(() => session.State == State.RampingUp, 5);
			// Making a new session while the resumed one ramps up aborts it, and the new one
			// starts as NotStarted.
			await OnMain(async () => Manager.InitNewStimulationSession());
			Assert.True(session.IsAborted);
			await Until(() => !Manager.Headset.IsConnected, 5);
			Assert.Equal(State.NotStarted, Manager.CurrentStimulationSession.State);
		}

		[Fact]
		public async Task AppClosed_RampsTheStimulationDown_AndTellsOfThePauseUntilTheAppIsBack()
		{
			var (session, _) = await NewSession();
			await OnMain(() => session.Start());
			await Until(() => session.State == State.RampingUp, 5);

			await OnMain(() => Manager.OnAppClosed());
			await Until(() => session.State == State.Paused, BaseHeadset.RAMP_DOWN_TIME + 5);
			await Until(() => LocalNotificationCenter.Requests.Count == 1, 5);
			Assert.Equal(Localization.Lang.StimulationPausedNotification_Title, LocalNotificationCenter.Requests[0].Title);

			await OnMain(() => Manager.OnAppResumed(Xamarin.Forms.Device.Android, "app", "1", "1.0"));
			Assert.Empty(LocalNotificationCenter.Requests);
			Assert.False(Manager.RunningInBackground);
		}

		[Fact]
		public async Task NewSession_StartsFromTodaysStimulatedTimeOnly()
		{
			await NewUser();
			Settings.StimulatedSecondsToday = 600;
			Settings.LastStimulationDateTime = System.DateTimeOffset.Now;
			await OnMain(async () => Manager.InitNewStimulationSession());
			// 1800 minus today's 600 leaves 1200.
			Assert.Equal(1200, Manager.CurrentStimulationSession.SecondsLeft);

			// From yesterday, the 600 s no longer count, so the full 1800 remain.
			Settings.LastStimulationDateTime = System.DateTimeOffset.Now.AddDays(-1);
			await OnMain(async () => Manager.InitNewStimulationSession());
			Assert.Equal(1800, Manager.CurrentStimulationSession.SecondsLeft);
		}

		[Fact]
		public async Task TimeUp_RampsDownAndFinishesTheSession()
		{
			var (session, states) = await NewSession(1797);

			await OnMain(() => session.Start());
			await Until(() => session.State == State.RampingDown, 6);
			await Until(() => session.IsFinished, BaseHeadset.RAMP_DOWN_TIME + 5);

			Assert.Equal(new[] { State.RampingUp, State.RampingDown, State.Finished }, states);
			// Reaching Finished requires that the day's full 1800 s have been counted.
			Assert.True(Settings.StimulatedSecondsToday >= 1800);
			// Finish looks 1.5 s later whether the headset is still worn.
			await Task.Delay(2000);
			// The headset is still worn, so finishing keeps it connected, unlike the abort in the
			// first test.
			Assert.True(Manager.Headset.IsConnected);
		}

		[Fact]
		public async Task TimeSafeguard_TracksAndPausesAStimulationPastItsTime()
		{
			// With 1810 s already done, the session starts at −10 s, below the −5 the check below
			// looks for.
			var (session, _) = await NewSession(1810);
			var sent = Segment.Analytics.Client.Sent;
			bool Activated()
			{
				lock (sent)
					return sent.Any(call => call.Name == "stimulation-time-safeguard-activated" && (double)call.Data["session-time-left"] < -5);
			}

			await OnMain(() => session.Start());
			await Until(Activated, 5);
			await Until(() => Manager.Headset.IsRampingDown, 5);
		}

		[Fact]
		public async Task UnsavedStimulation_IsQueuedOnceAndSent()
		{
			var email = await NewUser();
			var events = Manager.StimulationEventsManager;
			Settings.CurrentStimulationEventBackup = events.CreateStimulationEvent(300);

			await OnMain(() => events.HandleUnsavedStimulation());
			// The backup is cleared once handled, so the second call finds nothing and the server
			// total is 300, not 600.
			Assert.Null(Settings.CurrentStimulationEventBackup);
			await OnMain(() => events.HandleUnsavedStimulation());

			await Until(async () => {
				// Each pass syncs again, since one sync may not have reached the server yet.
				events.SyncEvents();
				return await ServerStimulatedTime(email) == 300;
			}, 5);
		}

		[Fact]
		public async Task AnEventQueuedWhileAnUploadWaits_IsSentByTheNextUpload()
		{
			var email = await NewUser();
			var events = Manager.StimulationEventsManager;
			Settings.CurrentStimulationEventBackup = events.CreateStimulationEvent(300);
			await OnMain(() => events.HandleUnsavedStimulation());
			// Between the two signals the upload that SyncEvents starts waits, and the second
			// event is queued meanwhile.
			TestHost.Server.Signal("STOP");
			try {
				events.SyncEvents();
				await Task.Delay(500);
				Settings.CurrentStimulationEventBackup = events.CreateStimulationEvent(200);
				await OnMain(() => events.HandleUnsavedStimulation());
			}
			finally {
				// Sent in finally so the server goes on even when a step throws, and later tests
				// do not hang.
				TestHost.Server.Signal("CONT");
			}

			await Until(async () => {
				events.SyncEvents();
				// 500 is 300 plus 200, so both events arrived, each once.
				return await ServerStimulatedTime(email) == 500;
			}, 5);
		}
	}
}
