/*
 * Builds the app's services and wires them together. These are API clients for the two base URLs,
 * a headset (a mock one on virtual devices), and the user, schedule, chat, stimulation-event,
 * tracking, calendar, notification and popup managers, which share one MainApiClient, Headset and
 * SegmentManager. The constructor waits for user initialisation. If a user is then logged in, it
 * copies the auth token and identity into the API client and tracking, and it subscribes to user,
 * API and headset events that forward to tracking. Platform lifecycle hooks drive the rest:
 * OnAppStarted creates the app instance, registers it and compares the stored version, while
 * OnAppClosed and OnAppResumed ramp down, disconnect or re-read the headset. It also owns the
 * single current stimulation session and relays stimulation button clicks.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Akavache;
using ElraVo.Api;
using ElraVo.Headset;
using ElraVo.Models;
using ElraVo.Pages;
using ElraVo.SessionControllers;
using ElraVo.Utils;
using ElraVo.Api.V2;
using Microsoft.AppCenter;
using Plugin.Calendars;
using Xamarin.Essentials;
using HeadsetErrorCode = ElraVo.Headset.HeadsetErrorCode;
using Unit = System.Reactive.Unit;
using HeadsetStimulationStatus = ElraVo.Headset.HeadsetStimulationStatus;
using OperationCanceledException = System.OperationCanceledException;

namespace ElraVo.Managers
{
    public class AppManager
    {
        /// <summary>
        /// Secure cache key for the last FCM token; SetFcmToken compares against it and
        /// RegisterAppInstance reads it back when the instance has no token.
        /// </summary>
        private const string FcmTokenStorageKey = "FcmToken";
        /// <summary>
        /// Preference key for the last version seen by OnAppStarted. It differs from the key
        /// LifecycleTrackingManager uses, so the two keep separate version records.
        /// </summary>
        private const string LAST_STARTED_VERSION = "AppManager_LastStartedVersion";
        /// <summary>
        /// Raised by RegisterAppInstance when the API response reports a newer version, passing its
        /// update link and whether the update is forced.
        /// </summary>
        public delegate void NewVersionAvailableEventHandler(string updateLink, bool forceUpdate);
        public event NewVersionAvailableEventHandler NewVersionAvailable;
        /// <summary>
        /// Raised by OnAppStarted when the numeric version is above the stored one. Because a
        /// missing value defaults to "0", it also fires on the first start after install.
        /// </summary>
        public event Action AppUpdated;
        
        /// <summary>
        /// Null until OnAppStarted runs; while null, SetFcmToken drops tokens and
        /// RegisterAppInstance cannot register.
        /// </summary>
        public AppInstanceModel AppInstance { get; private set; }
        public string Language { get; private set; }
        public string ApiUrlBase { get; private set; }
        public string TicketApiUrlBase { get; private set; }
        public bool RunningInSimulator => DeviceInfo.DeviceType == DeviceType.Virtual;
        /// <summary>
        /// Set to true at the end of OnAppClosed and back to false at the start of OnAppResumed.
        /// </summary>
        public bool RunningInBackground { get; private set; } = false;
        public bool AllowScreenRotationiOS { get; set; } = false;

        public BaseHeadset Headset { get; private set; }
        public MainApiClient MainApiClient { get; private set; }
        public UserManager UserManager { get; private set; }
        public ChatSessionManager ChatSessionManager { get; private set; }
        public ScheduleManager ScheduleManager { get; private set; }
        public StimulationEventsManager StimulationEventsManager { get; private set; }
        public SegmentManager TrackingManager { get; private set; }
        public AppRatingManager AppRatingManager { get; private set; }
        /// <summary>
        /// Replaced only by InitNewStimulationSession; OnAppClosed checks it before disconnecting
        /// an idle headset.
        /// </summary>
        public StimulationSessionController CurrentStimulationSession { get; private set; }
        public TicketApiClient TicketApiClient { get; private set; }
        // Handles track of events and sends them for segment tracking
        private LifecycleTrackingManager LifecycleTrackingManager { get; set; }
        public CalendarManager CalendarManager { get; private set; }
        public NotificationManager NotificationManager { get; private set; }

        public PopupsManager PopupsManager { get; private set; }

        public StimulationTimeSafeguard StimulationTimeSafeguard { get; private set; }

        /// <summary>
        /// "api/" is appended to each base with no separator, so both bases must end in a slash for
        /// the client URLs to be well formed.
        /// </summary>
        public AppManager(string apiBaseUrl, string ticketApiUrlBase, string segmentToken, string language)
        {
            Headset = !RunningInSimulator ? new CrossHeadset() : new MockHeadset();
            Language = language;
            ApiUrlBase = apiBaseUrl;
            TicketApiUrlBase = ticketApiUrlBase;
            MainApiClient = new MainApiClient(ApiUrlBase + "api/");
            TicketApiClient = new TicketApiClient(TicketApiUrlBase + "api/");
            // The cache is initialised before any manager is constructed.
            CacheManager.InitCache();

            this.TrackingManager = new SegmentManager(segmentToken);
            this.UserManager = new UserManager(this, MainApiClient, Headset, this.TrackingManager, language);
            this.ScheduleManager = new ScheduleManager(this, MainApiClient, UserManager, language);
            this.ChatSessionManager = new ChatSessionManager(MainApiClient, ScheduleManager, this.TrackingManager, language);
            this.StimulationEventsManager = new StimulationEventsManager(MainApiClient, this.UserManager, this.TrackingManager, this.Headset);
            this.AppRatingManager = new AppRatingManager(this.UserManager, this.TrackingManager);
            this.LifecycleTrackingManager = new LifecycleTrackingManager(this.TrackingManager);
            this.CalendarManager = new CalendarManager();
            this.NotificationManager = new NotificationManager();
            this.PopupsManager = new PopupsManager(this.UserManager);
            this.StimulationTimeSafeguard = new StimulationTimeSafeguard(Headset, this.TrackingManager);

            // Blocks the constructor until UserManager.Init has finished on the thread pool, so
            // the IsLoggedIn check below reads the initialised state.
            _ = Task.Run(this.UserManager.Init).Result;
            // Applies an existing login found at start. Logins that happen later reach tracking
            // through UserManager_UserLogin instead.
            if (this.UserManager.IsLoggedIn)
            {
                this.MainApiClient.AuthToken = this.UserManager.AuthToken;
                // Falls back to an empty id when there is no current user.
                this.TrackingManager.UserId = this.UserManager.CurrentUser?.Id ?? "";
                AppCenter.SetUserId(this.UserManager.CurrentUser?.Email);
            }

            // These handlers are attached after Init has completed, so nothing raised during Init
            // reaches them.
            this.UserManager.UserLogin += UserManager_UserLogin;
            this.UserManager.UserLogOut += UserManager_UserLogOut;
            MainApiClient.ApiRequestError += MainApiClient_ApiRequestError;
            MainApiClient.UnauthorizedError += MainApiClient_UnauthorizedError; 
             
            Headset.OnError += Headset_OnError;
            Headset.DeviceDiscovered += Headset_DeviceDiscovered;
            Headset.StimulationStatusChanged += Headset_StimulationStatusChanged;
            // Battery level is recorded together with the serial number at each stimulation start
            // and stop, so drain per session can be tracked.
            Headset.StimulationStarted += () =>
            {
                TrackingManager.TrackStimulationStartBatteryLevel(Headset.DeviceSerialNumber, Headset.BatteryLevel);
            };
            Headset.StimulationStopped += () =>
            {
                TrackingManager.TrackStimulationStopBatteryLevel(Headset.DeviceSerialNumber, Headset.BatteryLevel);
            };
        }

        /// <summary>
        /// The platform calls this once at start. AppInstance is created here, before the first
        /// RegisterAppInstance, and from then on SetFcmToken can accept tokens.
        /// </summary>
        public async void OnAppStarted(string platform, string appId, string version, string humanReadableVersion)
        {
            LifecycleTrackingManager.OnApplicationOpened(platform, appId, version, humanReadableVersion, false);

            this.AppInstance = new AppInstanceModel { Platform = platform, AppId = appId, AppVersion = version};
            await StimulationEventsManager.HandleUnsavedStimulation();
            StimulationEventsManager.SyncEvents();
            await RegisterAppInstance();
            
            // Both version checks must run before StoreCurrentAppVersion. Example: with stored
            // "41" and current "42", 42 > 41 raises AppUpdated. On a fresh install no value is
            // stored, so "0" is used, which raises AppUpdated and also triggers
            // TrackScreenResolution.
            if (IsAppUpdated(version))
            {
                AppUpdated?.Invoke();
            }

            if (IsNewInstall())
            {
                TrackScreenResolution();
            }
            
            StoreCurrentAppVersion(version);
            NotificationManager.RegisterNotificationActions();
        }

        /// <summary>
        /// call from the os lifecycle event. xamarin app lifecycle may not be reliable
        /// </summary>
        public async Task OnAppClosed()
        {
            // The background flag is set only after the headset handling and the settings save
            // have completed.
            LifecycleTrackingManager.OnApplicationBackgrounded();
            await HandleHeadsetOnAppClosed();
            UserManager.SaveUserSettings();
            this.RunningInBackground = true;
        }

        /// <summary>
        /// A stimulating headset keeps running with a notification when the platform allows
        /// background stimulation; otherwise it is ramped down unless a ramp-down is already in
        /// progress. A connected headset that is not stimulating is disconnected only when no
        /// stimulation session is running. A disconnected headset is left alone.
        /// </summary>
        private async Task HandleHeadsetOnAppClosed()
        {
            if (Headset.IsConnected)
            {
                if (Headset.IsStimulating)
                {
                    if (PlatformUtils.AllowStimulationInBackground())
                    {
                        // We should in theory always show notification since we intend to start stim on ios
                        NotificationManager.ShowBackgroundStimulationNotification();
                    }
                    else if (!Headset.IsRampingDown)
                    {
                        // Ramp down since the board does not stop when the app is closed or iOS will not let us keep
                        // the connection open to the headset for long.
                        await Headset.RampDown();
                        // At this point the headset status should be: ramping down since it was still stimulating
                        // when rampdown was called
                    }
                }
                else if (CurrentStimulationSession == null || !CurrentStimulationSession.IsRunning)
                {
                    // Disconnect if the headset is not stimulating and no session is running
                    await Headset.Disconnect();
                }
            }
        }

        /// <summary>
        /// Re-reads the stimulation status from a connected headset because the status may have
        /// changed while the app was in the background, then cancels the background notification
        /// that OnAppClosed may have shown.
        /// </summary>
        public async Task OnAppResumed(string platform, string appId, string version, string humanReadableVersion)
        {
            RunningInBackground = false;
            
            LifecycleTrackingManager.OnApplicationOpened(platform, appId, version, humanReadableVersion, true);
            if (Headset != null && Headset.IsConnected)
            {
                await Headset.ReadStimulationStatus();
            }

            NotificationManager.CancelBackgroundStimulationNotification();
            
            // Need to handle OnAppResumed here and not in MainPage.AppOnResume since static MainPage is available
            // but not AppManager.Instance (which is created after the app has resumed from background)
            MainPage.Instance?.OnAppResumed();
        }

        /// <summary>
        /// Re-registers the app instance on login because RegisterAppInstance only sends while a
        /// user is logged in.
        /// </summary>
        private async void UserManager_UserLogin(UserModel userModel)
        {
            System.Console.WriteLine("User logged in " + userModel.Email);
            TrackingManager.TrackUserLogin(userModel.Id, userModel.Email, ApiUrlBase);
            AppCenter.SetUserId(userModel.Email);
            await RegisterAppInstance();
        }

        private void UserManager_UserLogOut(UserModel userModel)
        {
            TrackingManager.TrackUserLogout();
        }

        private void MainApiClient_ApiRequestError(RequestException ex)
        {
            TrackingManager.TrackError(ex, true);
        }

        private void MainApiClient_UnauthorizedError(UnauthorizedException exception)
        {
            TrackingManager.TrackError(exception, true);
        }

        /// <summary>
        /// Call this when a new fcm token is retrieved. Stores the FcmToken to this.AppInstance which is sent to
        /// API in RegisterAppInstance. If the token has changed, also store in secure cache storage
        /// </summary>
        /// <param name="fcmToken"></param>
        public async void SetFcmToken(string fcmToken)
        {
            // A token that arrives before OnAppStarted has created AppInstance is dropped without
            // being stored.
            if (string.IsNullOrEmpty(fcmToken) || this.AppInstance == null)
            {
                return;
            }

            string storedToken = await this.GetStoredFcmToken();
            // A token equal to the stored one changes nothing. AppInstance.FcmToken is then filled
            // from the store by RegisterAppInstance.
            if (!fcmToken.Equals(storedToken))
            {
                AppInstance.FcmToken = fcmToken;
                // Store in secure cache storage
                await BlobCache.Secure.InsertObject(FcmTokenStorageKey, fcmToken);
                await RegisterAppInstance();
            }
        }
        
        /// <summary>
        /// Returns null when no token has ever been stored (KeyNotFoundException).
        /// </summary>
        private async Task<string> GetStoredFcmToken()
        {
            try
            {
                return await BlobCache.Secure.GetObject<string>(FcmTokenStorageKey).GetAwaiter();
            }
            catch (KeyNotFoundException) { }

            return null;
        }

        /// <summary>
        /// Both version strings are parsed as integers, so a version that is not an integer throws
        /// FormatException.
        /// </summary>
        private bool IsAppUpdated(string currentVersion)
        {
            var lastStartedVersion = Preferences.Get(LAST_STARTED_VERSION, "0");
            return (Int32.Parse(currentVersion) > Int32.Parse(lastStartedVersion));
        }
        
        private bool IsNewInstall()
        {
            return !Preferences.ContainsKey(LAST_STARTED_VERSION);
        }
        /// <summary>
        /// Converts pixel dimensions to density-independent units, for example 1080 px at density
        /// 3.0 gives 360. All four values are truncated to int.
        /// </summary>
        private void TrackScreenResolution()
        {
            double width = DeviceDisplay.MainDisplayInfo.Width;
            double height = DeviceDisplay.MainDisplayInfo.Height;
            double dpWidth = width / DeviceDisplay.MainDisplayInfo.Density;
            double dpHeight = height / DeviceDisplay.MainDisplayInfo.Density;

            TrackingManager.TrackScreenResolution((int)width, (int)height, (int)dpWidth, (int)dpHeight);
        }

        private void StoreCurrentAppVersion(string appVersion)
        {
            Preferences.Set(LAST_STARTED_VERSION, appVersion);
        }

        /// <summary>
        /// First fills a missing token from the secure store. It sends only when a user is logged
        /// in and a token exists, and returns null in every other case, including when the API
        /// throws ApiClientException.
        /// </summary>
        public async Task<AppVersionCheckResponseModel> RegisterAppInstance()
        {
            if (string.IsNullOrWhiteSpace(this.AppInstance?.FcmToken))
            {
                string token = await this.GetStoredFcmToken();
                if (this.AppInstance != null)
                {
                    this.AppInstance.FcmToken = token;
                }
            }
            
            if (this.UserManager.IsLoggedIn && !string.IsNullOrWhiteSpace(this.AppInstance?.FcmToken))
            {
                try
                {
                    var versionCheckResponseModel = await this.MainApiClient.RegisterAppInstance(this.AppInstance);
                    if (versionCheckResponseModel.NewVersionAvailable)
                    {
                        this.NewVersionAvailable?.Invoke(versionCheckResponseModel.UpdateLink, versionCheckResponseModel.ForceUpdate);
                    }
                    
                    return versionCheckResponseModel;
                }
                catch (ApiClientException) {}
            }

            return null;
        }

        private void Headset_StimulationStatusChanged(HeadsetStimulationStatus status)
        {
            TrackingManager.TrackHeadsetStatus(Headset.DeviceSerialNumber, status);
            
        }

        private void Headset_OnError(HeadsetErrorCode error, string message)
        {
            TrackingManager.TrackHeadsetError(Headset.DeviceSerialNumber, error, message);
        }
        
        private void Headset_DeviceDiscovered(BasePeripheral peripheral)
        {
            TrackingManager.TrackHeadsetSeen(peripheral);
        }

        /// <summary>
        /// Any running session is aborted before the old controller is disposed. The new controller
        /// gets the same shared headset, notification, user, events and tracking managers.
        /// </summary>
        public void InitNewStimulationSession()
        {
            if (CurrentStimulationSession != null)
            {
                if (CurrentStimulationSession.IsRunning)
                {
                    CurrentStimulationSession.Abort();
                }
                CurrentStimulationSession.Dispose();
            }
            
            CurrentStimulationSession = new StimulationSessionController(Headset, NotificationManager, UserManager, StimulationEventsManager, TrackingManager);
        }
        
        
        // Use to open the settings page or the next treatment with a button on any page
        public event EventHandler StimulationButtonClicked;
        public event EventHandler InClinicStimulationButtonClicked;

        /// <summary>
        /// Raises the event with this manager as sender so any page can react to the button.
        /// </summary>
        public void NotifyStimulationButtonClicked()
        {
            StimulationButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyInClinicStimulationButtonClicked()
        {
            InClinicStimulationButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
