// The headset rules: BaseHeadset's connection, status handling, settings protocol, ramps and errors, on the app's own MockHeadset.
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Headset;
using Xunit;
using static ElraVo.Tests.TestHost;
using Status = ElraVo.Headset.HeadsetStimulationStatus;

namespace ElraVo.Tests
{
	/// <summary>Each test has a MockHeadset of its own, so these run beside the Rules tests (keeping their data folder).</summary>
	[Collection("Headset")]
	public class HeadsetTests
	{
		/// <summary>A MockHeadset found by a scan and connected, as HeadsetConnectionHelper does it.</summary>
		internal static async Task<MockHeadset> Connected(MockHeadset headset = null)
		{
			// With no headset given, the shared host is started and a fresh MockHeadset made; a
			// headset passed in, such as a DroppingHeadset, counts on its caller having called
			// Start already.
			if (headset == null) {
				await Start(false);
				headset = new MockHeadset();
			}
			// Scan and connect run together on the main thread; Connect takes the first device the
			// scan found, so the scan must finish first, and a refused connection fails the test
			// here.
			await OnMain(async () => {
				await headset.ScanForPeripherals();
				Assert.True(await headset.Connect(headset.DiscoveredConnectableDevices[0]));
			});
			return headset;
		}

		/// <summary>Starts the wait for electrodes on a connected headset, as the prepare page does, and waits for the user.</summary>
		internal static async Task WalkToUser(BaseHeadset headset)
		{
			// The wait is started on the main thread, then the test polls for up to 10 seconds
			// while the headset walks its own statuses to UserDetected; ramping without a user
			// throws, so ramp tests call this first.
			await OnMain(() => headset.StartWaitingForElectrodes());
			await Until(() => headset.StimulationStatus == Status.UserDetected, 10);
		}

		[Fact]
		public async Task Connect_ReadsTheHeadsetAndWritesTheDefaultSettings()
		{
			var headset = await Connected();

			Assert.True(headset.IsConnected);
			Assert.Equal(Status.Idle, headset.StimulationStatus);
			Assert.Equal("000000", headset.DeviceSerialNumber);
			Assert.Equal(50, headset.BatteryLevel);
			Assert.Equal(BaseHeadset.MAX_STIMULATION_TIME, await OnMain(() => headset.GetMaxStimulationTime()));
			// The ramp-up rate written on connect is the full current over the ramp-up time, so a
			// ramp reaches MAX_CURRENT after RAMP_UP_TIME.
			Assert.Equal(BaseHeadset.MAX_CURRENT / BaseHeadset.RAMP_UP_TIME, await OnMain(() => headset.ReadSetting(HeadsetSetting.CurrentRampUpRate)));
		}

		[Fact]
		public async Task WaitingForElectrodes_RunsTheSelfDiagnosticThenWalksToTheUser()
		{
			var headset = await Connected();
			var seen = new List<Status>();
			headset.StimulationStatusChanged += seen.Add;
			// Before the walk no user is detected, so ramping up is refused.
			Assert.False(headset.IsRampUpAllowed());

			await WalkToUser(headset);
			// The statuses are raised as the mock moves on, so the list is awaited until it holds
			// all five before their order is compared.
			await Until(() => seen.Count == 5, 5);

			Assert.Equal(new[] { Status.SelfDiagnostic, Status.WaitForElectrodes, Status.ElectrodesDetected, Status.WaitForUser, Status.UserDetected }, seen);
			Assert.True(headset.AreElectrodesDetected());
			Assert.True(headset.IsRampUpAllowed());
		}

		[Fact]
		public async Task RampUp_WithoutAUser_ThrowsAndEndsTheTingle()
		{
			var headset = await Connected();

			await Assert.ThrowsAsync<NoUserDetectedException>(() => OnMain(() => headset.RampUp(true)));

			Assert.False(headset.IsTingling);
			Assert.Equal(Status.Idle, headset.StimulationStatus);
		}

		[Fact]
		public async Task TargetCurrent_MovesIn100MicroampStepsUpTo2Milliamps()
		{
			var headset = await Connected();

			// The raise reports 0.0021 while the target read back stays at MAX_CURRENT; lowering
			// from there returns 0.0019, which the last read confirms is stored. Floats are
			// compared to six decimals.
			var raised = await OnMain(() => headset.IncreaseTargetCurrent());
			var kept = await OnMain(() => headset.ReadSetting(HeadsetSetting.TargetCurrent));
			var lowered = await OnMain(() => headset.DecreaseTargetCurrent());

			Assert.Equal(0.0021f, raised, 6);
			Assert.Equal(BaseHeadset.MAX_CURRENT, kept);
			Assert.Equal(0.0019f, lowered, 6);
			Assert.Equal(lowered, await OnMain(() => headset.ReadSetting(HeadsetSetting.TargetCurrent)));
		}

		[Fact]
		public async Task ShamMode_WritesItsOwnCurrentAndReportsAFakeRampOverTheRealOne()
		{
			var headset = await Connected();
			await WalkToUser(headset);
			var real = new List<short>();
			// CurrentChanged passes a reported and an actual current; only the actual is kept, so
			// the test can require that the real output stays zero while the reported one climbs.
			headset.CurrentChanged += (reported, actual) => real.Add(actual);

			await OnMain(() => headset.SetStimulationMode(HeadsetStimulationModes.Sham));
			Assert.Equal(ShamStimulationMode.SHAM_MAX_CURRENT, await OnMain(() => headset.ReadSetting(HeadsetSetting.TargetCurrent)));
			await OnMain(() => headset.RampUp());
			// A measured current of 32 shows the fake ramp moving; the disconnect afterwards ends
			// it.
			await Until(() => headset.MeasuredCurrent >= 32, 6);

			Assert.All(real, current => Assert.Equal(0, current));
			await OnMain(() => headset.Disconnect());
		}

		[Fact]
		public async Task Disconnect_DropsTheLinkAndLaterReadsReportAFailure()
		{
			var headset = await Connected();
			var disconnected = 0;
			var errors = new List<HeadsetErrorCode>();
			headset.Disconnected += () => disconnected++;
			headset.OnError += (error, message) => errors.Add(error);

			await OnMain(() => headset.Disconnect());
			await Until(() => disconnected == 1, 5);
			Assert.False(headset.IsConnected);
			Assert.Equal(Status.Unknown, headset.StimulationStatus);

			// After the disconnect, a status read returns Unknown and raises one ReadWriteFailure
			// through OnError, which arrives later and so is awaited.
			Assert.Equal(Status.Unknown, await OnMain(() => headset.ReadStimulationStatus()));
			await Until(() => errors.Count == 1, 5);
			Assert.Equal(HeadsetErrorCode.ReadWriteFailure, errors[0]);
		}

		/// <summary>A MockHeadset whose link can drop, as a lost BLE connection drops it.</summary>
		class DroppingHeadset : MockHeadset
		{
			/// <summary>
			/// DisconnectBle is reachable from a subclass; wrapping it lets the test drop the link
			/// without going through Disconnect.
			/// </summary>
			public void Drop() => DisconnectBle();
		}

		[Fact]
		public async Task ALinkDroppedWhileStimulating_StopsTheClockAndReportsOneStop()
		{
			await Start(false);
			// Each pass uses a headset of its own: one dropped during the ramp-up, one after
			// RampDown has begun, and both must end in a single stop.
			foreach (var rampDown in new[] { false, true }) {
				var headset = new DroppingHeadset();
				await Connected(headset);
				await WalkToUser(headset);
				var stopped = 0;
				headset.StimulationStopped += () => stopped++;
				await OnMain(() => headset.RampUp());
				if (rampDown)
					await OnMain(() => headset.RampDown());

				await OnMain(() => { headset.Drop(); return Task.CompletedTask; });
				await Until(() => stopped == 1, 5);
				// The duration is read as soon as the stop is seen and again a second later; equal
				// values show the clock stopped with the link, and stopped still being 1 shows no
				// second stop.
				var duration = headset.GetStimulationDuration();
				await Task.Delay(1000);

				Assert.Equal(1, stopped);
				Assert.Equal(duration, headset.GetStimulationDuration());
			}
		}

		[Fact]
		public async Task DisconnectWhenTakenOff_WaitsUntilTheUserTakesItOff()
		{
			var headset = await Connected();
			await WalkToUser(headset);

			// This only arms the disconnect: the headset stays connected while worn, and writing
			// WaitForUser, the status once it is taken off, drops the link at once.
			await OnMain(() => headset.DisconnectWhenTakenOff());
			Assert.True(headset.IsConnected);

			await OnMain(() => headset.WriteStimulationStatus(Status.WaitForUser));
			Assert.False(headset.IsConnected);
		}

		[Fact]
		public async Task RampUp_HoldsTheCurrentThenRampsDownAndStops()
		{
			var headset = await Connected();
			await WalkToUser(headset);
			int started = 0, rampDown = 0, stopped = 0;
			headset.StimulationStarted += () => started++;
			headset.StimulationRampDown += () => rampDown++;
			headset.StimulationStopped += () => stopped++;

			await OnMain(() => headset.RampUp());
			Assert.Equal(Status.RampUp, headset.StimulationStatus);
			await Until(() => started == 1, 5);

			// The wait allows RAMP_UP_TIME plus five seconds; at CurrentHold the measured ratio
			// must reach 1, and the duration, counted from the ramp-up, lies near RAMP_UP_TIME.
			await Until(() => headset.StimulationStatus == Status.CurrentHold, BaseHeadset.RAMP_UP_TIME + 5);
			await Until(() => System.Math.Abs(headset.GetMeasuredCurrentRatio() - 1) < 1e-6, 5);
			Assert.InRange(headset.GetStimulationDuration(), BaseHeadset.RAMP_UP_TIME - 1, BaseHeadset.RAMP_UP_TIME + 5);

			await OnMain(() => headset.RampDown());
			Assert.Equal(Status.RampDown, headset.StimulationStatus);
			await Until(() => rampDown == 1, 5);
			// The duration read when the ramp-down begins must equal the one after the stop, so
			// the ramp-down adds no time.
			var duration = headset.GetStimulationDuration();

			await Until(() => headset.StimulationStatus == Status.WaitForUser, BaseHeadset.RAMP_DOWN_TIME + 5);
			await Until(() => stopped == 1, 5);
			Assert.Equal(duration, headset.GetStimulationDuration());
			Assert.Equal(1, started);
		}
	}
}
