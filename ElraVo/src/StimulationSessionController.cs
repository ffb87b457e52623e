/*
 * Tracks a daily stimulation allowance of 1800 seconds and moves the session state in response to
 * the headset's status events, not its own calls. Start subscribes to those events and requests a
 * ramp-up. The handler then starts or stops a one-second timer and moves State through RampingUp,
 * CurrentHold, RampingDown, Paused and finally Finished. Each tick saves progress, starts the
 * headset's end sequence near the end, and requests a ramp-down once the time is used up. Abort
 * and Finish unsubscribe and disconnect the headset, and after that any further state change
 * throws.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Headset;
using ElraVo.Managers;
using Segment.Model;

namespace ElraVo
{
    /// <summary>
    /// The state's valid values are defined by the StimulationSessionState Enum.
    /// Every request the user performs is reflected in this class.
    /// </summary>
    public class StimulationSessionController
    {
        private readonly NotificationManager notificationManager;
        private readonly UserManager userManager;
        private readonly StimulationEventsManager stimulationEventsManager;
        private readonly SegmentManager trackingManager;

        public event EventHandler Disposed;

        public StimulationSessionState State { get; private set; }

        private BaseHeadset Headset { get; }

        /// <summary>
        /// Combines the remainder banked from earlier runs with the stopwatch of the current run.
        /// For example, 1200 banked and 300 on the stopwatch give 900 left, 900 elapsed and a
        /// PercentDone of 50.
        /// </summary>
        public double SecondsLeft => secondsLeftToday - Headset.GetStimulationDuration();

        public double SecondsElapsed => StimulationSeconds - SecondsLeft;

        /// <summary>
        /// Counted down by one per timer tick, separately from SecondsLeft. Within this class it is
        /// only reported in the ramp-down retry tracking.
        /// </summary>
        public double LegacySecondsLeft { get; set; } = StimulationSeconds;

        public Utils.Timer StimulationTimer { get; }

        public event EventHandler<StimulationSessionState> StateChanged;

        /// <summary>
        /// Seconds left of today's session
        /// </summary>
        private double secondsLeftToday = StimulationSeconds;

        private const int StimulationSeconds = 1800;
        private const int TimerTickMilliseconds = 1000;
        private bool isInClinicSession;
        private bool endSequenceStarted;
        /// <summary>
        /// Counts the timer ticks at which the time was already used up but the headset had not yet
        /// reported a ramp-down.
        /// </summary>
        private int rampDownRetryCounter = 0;

        private bool HasStarted => State != StimulationSessionState.NotStarted;

        public float PercentDone => (float)(1 - SecondsLeft / StimulationSeconds) * 100f;

        public bool IsStimulating =>
            State == StimulationSessionState.CurrentHold ||
            State == StimulationSessionState.RampingUp ||
            State == StimulationSessionState.RampingDown;

        public bool IsFinished => State == StimulationSessionState.Finished;

        public bool IsAborted => State == StimulationSessionState.Aborted;

        /// <summary>
        /// True from the first state change away from NotStarted until the session is finished or
        /// aborted, including while Paused.
        /// </summary>
        public bool IsRunning => !IsFinished && HasStarted && !IsAborted;
        public bool ShouldAskPainRating { get; set; }

        public bool IsInClinicSession
        {
            get => isInClinicSession;
            set
            {
                isInClinicSession = value;
                // Turning a clinic session on restores the full 1800-second allowance, and
                // SaveCurrentStimulationState then skips persisting, so clinic stimulation is not
                // written to the user's daily progress. Turning it off restores nothing.
                if (value)
                {
                    secondsLeftToday = StimulationSeconds;
                    LegacySecondsLeft = StimulationSeconds;
                }
            }
        }

        public StimulationSessionController(
            BaseHeadset headset,
            NotificationManager notificationManager,
            UserManager userManager,
            StimulationEventsManager stimulationEventsManager,
            SegmentManager trackingManager)
        {
            Headset = headset;
            this.notificationManager = notificationManager;
            this.userManager = userManager;
            this.stimulationEventsManager = stimulationEventsManager;
            this.trackingManager = trackingManager;

            StimulationTimer = new Utils.Timer(TimerTickMilliseconds);
            StimulationTimer.Elapsed += StimulationTimer_Elapsed;

            UpdateState(StimulationSessionState.NotStarted);

            notificationManager.PauseStimulationAction += LocalNotificationManager_PauseStimulationAction;

            // Resumes today's progress when the last saved run started on today's date; for
            // example, 600 stimulated seconds leave 1200. On any other date the full allowance
            // stands.
            if (userManager.CurrentUserSettings.LastStimulationDateTime.Date == DateTimeOffset.Now.Date)
            {
                //start the session counting from the last recorvery point
                secondsLeftToday = StimulationSeconds - userManager.CurrentUserSettings.StimulatedSecondsToday;
                LegacySecondsLeft = StimulationSeconds - userManager.CurrentUserSettings.StimulatedSecondsToday;
            }

            // The stopwatch is reset here so that SecondsLeft starts from the restored remainder.
            headset.ResetStimulationStopwatch();
        }

        private void UpdateState(StimulationSessionState newState)
        {
            // Finished and Aborted are terminal, so any later call, including a second Abort,
            // throws.
            if (State == StimulationSessionState.Finished || State == StimulationSessionState.Aborted)
            {
                throw new Exception("Cannot change state of a finished/aborted stimulation session.");
            }
            // Listeners hear of a state only when it actually changes.
            if (newState != State)
            {
                State = newState;
                StateChanged?.Invoke(this, State);
            }
        }

        private async void StimulationTimer_Elapsed(object sender, EventArgs e)
        {
            LegacySecondsLeft -= 1.0;

            // The end sequence starts once, at the first tick with 30 seconds or less left, and
            // endSequenceStarted is never cleared here.
            if (SecondsLeft <= 30 && endSequenceStarted == false)
            {
                endSequenceStarted = true;
                await Headset.StartEndSequence();
            }

            SaveCurrentStimulationState();

            // Once the time is used up, each tick requests a ramp-down again. The timer keeps
            // running until the headset reports ramping down, and the status handler then stops
            // it.
            if (SecondsLeft <= 0)
            {
                await PauseStimulation();
                await HandleRampDownRetries();
            }
        }

        /// <summary>
        /// The first attempt after time ran out is not tracked, and later attempts are tracked as
        /// retries. On the twelfth the counter is 11, so the timer stops and the session is
        /// aborted.
        /// </summary>
        private async Task HandleRampDownRetries()
        {
            if (rampDownRetryCounter > 0)
            {
                trackingManager.TrackDebugEvent("ramp-down-failed-retrying", new Properties()
                {
                    {"RetryCount", rampDownRetryCounter},
                    {"SessionTimeLeft", SecondsLeft},
                    {"LegacySecondsLeft", LegacySecondsLeft}
                });

            }

            if (rampDownRetryCounter > 10)
            {
                trackingManager.TrackDebugEvent("ramp-down-failed-aborting", new Properties());
                StimulationTimer.Stop();
                await Abort();
            }

            rampDownRetryCounter++;
        }

        private void SaveCurrentStimulationState()
        {
            // Clinic sessions leave the stored daily progress untouched.
            if (IsInClinicSession)
            {
                return;
            }

            userManager.CurrentUserSettings.StimulatedSecondsToday = SecondsElapsed;

            // Subtracts the current stopwatch duration, so the stored time is when the current run
            // began; the constructor compares its date with today.
            var stimulationStartDateTime =
                DateTimeOffset.Now - TimeSpan.FromSeconds(Headset.GetStimulationDuration());

            userManager.CurrentUserSettings.LastStimulationDateTime = stimulationStartDateTime;
            
            if (userManager.CurrentUserSettings.CurrentStimulationEventBackup != null)
            {
                userManager.CurrentUserSettings.CurrentStimulationEventBackup.value = Headset.GetStimulationDuration();
            }
            
            // Writes to storage only when the elapsed seconds fall in the first second of a
            // minute. For example, 120.4 saves and 121.4 does not, which gives roughly one save
            // per minute.
            if (SecondsElapsed % 60 < 1) // Do not sync every second
            {
                userManager.SaveUserSettings();
            }
        }

        /// <summary>
        /// start the session
        /// </summary>
        public async Task Start()
        {
            // Acts only from NotStarted or Paused and only when the headset allows a ramp-up. The
            // state itself changes later, when the headset reports ramping.
            if (State == StimulationSessionState.Paused || State == StimulationSessionState.NotStarted)
            {
                if (Headset.IsRampUpAllowed())
                {
                    // Subscribing only on the first start keeps the handler from being attached
                    // twice across pause and resume.
                    if (State == StimulationSessionState.NotStarted)
                    {
                        Headset.StimulationStatusChanged += Headset_StimulationStatusChanged;
                    }

                    await Headset.RampUp();
                }
            }
        }

        /// <summary>
        /// Pauses the current session.
        /// </summary>
        public async Task PauseStimulation()
        {
            // A ramp-down is requested only if both the session and the headset are stimulating
            // and no ramp-down is already under way.
            if (IsStimulating && Headset.IsStimulating && !Headset.IsRampingDown)
            {
                await Headset.RampDown();
            }
        }

        /// <summary>
        /// After the user has aborted a current session
        /// </summary>
        public async Task Abort()
        {
            // Unsubscribing first means later headset status events cannot reach UpdateState,
            // which throws once the state is terminal.
            CleanUpEventListeners();
            UpdateState(StimulationSessionState.Aborted);

            // as a security precaution, turn off headset entirely when stimulation is aborted
            await DisconnectHeadset();
        }

        /// <summary>
        /// Finishes the session, aka. counting the seconds
        /// </summary>
        private async Task Finish()
        {
            CleanUpEventListeners();
            UpdateState(StimulationSessionState.Finished);
            await DisconnectHeadset();
        }

        public void Dispose()
        {
            CleanUpEventListeners();
            // Detaches the headset listener without changing State, then raises Disposed with null
            // event args.
            Disposed?.Invoke(this, null);
        }

        private void CleanUpEventListeners()
        {
            Headset.StimulationStatusChanged -= Headset_StimulationStatusChanged;
        }

        private async void Headset_StimulationStatusChanged(HeadsetStimulationStatus status)
        {
            // Status changes while the headset is tingling are ignored entirely.
            if (Headset.IsTingling)
            {
                return;
            }

            if (Headset.IsRamping)
            {
                if (Headset.IsRampingUp)
                {
                    // Each ramp-up starts the timer and stores a new stimulation event backup,
                    // seeded with the current stopwatch duration.
                    StimulationTimer.Start();
                    UpdateState(StimulationSessionState.RampingUp);
                    userManager.CurrentUserSettings.CurrentStimulationEventBackup =
                        stimulationEventsManager.CreateStimulationEvent(Headset.GetStimulationDuration());
                }
                else
                {
                    // Progress is saved before the timer stops, so the last partial tick is kept.
                    SaveCurrentStimulationState();
                    StimulationTimer.Stop();
                    UpdateState(StimulationSessionState.RampingDown);
                }
            }
            else if (status == HeadsetStimulationStatus.CurrentHold)
            {
                UpdateState(StimulationSessionState.CurrentHold);
            }

            else
            {
                // headset is not stimulating
                if (!Headset.IsStimulating)
                {
                    // Stimulation has ended here, so the timer halts even when the session is not
                    // running.
                    StimulationTimer.Stop();

                    //after stopped or when paused, always ramping down first.
                    if (IsRunning)
                    {
                        // Subtract the stimulated duration from the seconds left today
                        secondsLeftToday -= Headset.GetStimulationDuration();

                        Headset.ResetStimulationStopwatch();

                        // When the time is used up, the session finishes, which detaches this
                        // handler and disconnects the headset. Otherwise it becomes Paused and
                        // Start can resume it.
                        if (SecondsLeft <= 0)
                        {
                            await Finish();

                            // only show this notification when the app is running in background
                            if (App.AppManager.RunningInBackground)
                            {
                                notificationManager.ShowStimulationFinishedNotification();
                            }
                        }
                        else
                        {
                            UpdateState(StimulationSessionState.Paused);
                            
                            // only show this notification when the app is running in background
                            if (App.AppManager.RunningInBackground)
                            {
                                notificationManager.ShowStimulationPausedNotification();
                            }
                        }
                    }
                }
            }
        }

        private async Task DisconnectHeadset()
        {
            // A disconnect is requested only while the headset is connected.
            if (Headset.IsConnected)
            {
                await Headset.DisconnectWhenTakenOff();
            }
        }

        private void LocalNotificationManager_PauseStimulationAction()
        {
            // The notification's pause action is routed to PauseStimulation, and its task is not
            // awaited here.
            PauseStimulation();
        }
    }
}
