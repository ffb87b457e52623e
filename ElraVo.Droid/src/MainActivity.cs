/*
 * Hosts the Xamarin.Forms app on Android. OnCreate initialises Forms, Essentials, image loading,
 * dialogs, a notification channel, the push topic subscription and an ANR watchdog, then loads App
 * and passes the launch intent's notification data on. When the user leaves during a ramp-up or
 * hold, the activity enters square picture-in-picture. The mode-change callback then registers a
 * "media_control" receiver, lays an animation view over the content that follows the current
 * session's state and timer, and offers a stop action. Leaving the mode removes the view, its
 * state handlers and the receiver.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using ElraVo.Droid.Pip;
using ElraVo.Localization;
using ElraVo.Pages;
using ElraVo.Utils;
using FFImageLoading.Forms.Platform;
using Plugin.CurrentActivity;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidX.Annotations;
using Acr.UserDialogs;
using ElraVo.Headset;
using Android;
using Android.Runtime;
using RelativeLayout = Android.Widget.RelativeLayout;

namespace ElraVo.Droid
{
    using global::Android.Gms.Tasks;
    using global::Android.Graphics.Drawables;
    using global::Firebase;
    using global::Firebase.Messaging;
    using Xamarin.ANRWatchDog;

    /// <summary>
    /// Declaring orientation and size changes in ConfigurationChanges makes Android deliver them to
    /// the running activity instead of recreating it, including the resizes on entering and leaving
    /// picture-in-picture. SingleTask means a link or tap reaching an existing instance arrives
    /// through OnNewIntent. The two filters accept browsable VIEW links with the given scheme and
    /// hosts.
    /// </summary>
    [Activity(Icon = "@mipmap/icon",
        Theme = "@style/MainTheme",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait,
        SupportsPictureInPicture = true,
        LaunchMode = LaunchMode.SingleTask,
        Exported = true)]
    [IntentFilter(new[] { Intent.ActionView },
        DataScheme = "flowns",
        DataHost = "account.confirmed",
        Categories = new[] {
            Intent.CategoryDefault,
            Intent.CategoryBrowsable
        })]
    [IntentFilter(new[] { Intent.ActionView },
        DataScheme = "flowns",
        DataHost = "open",
        Categories = new[] {
            Intent.CategoryDefault,
            Intent.CategoryBrowsable
        })]
    public class MainActivity : FormsAppCompatActivity, ANRWatchDog.IANRListener
    {
        // OnActivityResult forwards every result here without calling base, so each subscriber
        // must check requestCode itself.
        public event Action<int, Result, Intent> ActivityResult;
        // Set at the very start of OnCreate, so it holds the most recently created activity.
        internal static MainActivity Instance { get; private set; }
        private PipBroadcastReceiver receiver;
        // Built with the activity, then given its listener and started at the end of OnCreate;
        // stalls are reported to OnAppNotResponding.
        private Xamarin.ANRWatchDog.ANRWatchDog anrWatchDog = new Xamarin.ANRWatchDog.ANRWatchDog();
        // Created only in OnUserLeaveHint; before that, UpdatePictureInPictureActions and
        // RemovePipActions throw NullPointerException.
        private PictureInPictureParams.Builder pipParamsBuilder;
        private RelativeLayout pipLayout;
        private PipStimulationAnimation pipStimulationAnimation;

        // These properties query the headset or app manager on every read, so each call gets
        // current values.
        private float MeasuredCurrentRatio => (float)App.AppManager.Headset.GetMeasuredCurrentRatio();
        private double HeadsetRampTimeLeft => App.AppManager.Headset.GetRampTimeLeft();
        private StimulationSessionController StimulationSession => App.AppManager.CurrentStimulationSession;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Instance = this;

            // Both layouts are assigned before base.OnCreate, which reads them when it builds the
            // Forms toolbar and tabs.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Window?.SetSoftInputMode(SoftInput.AdjustResize);

            CrossCurrentActivity.Current.Init(this, null);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Platform.Init(this, savedInstanceState);

            CachedImageRenderer.Init(true);
            CachedImageRenderer.InitImageViewHandler();

            UserDialogs.Init(this);

            // The channel is created before App is loaded, so notifications raised during app
            // startup already have a channel.
            LocalNotificationCenter.CreateNotificationChannel(new Plugin.LocalNotification.AndroidOption.NotificationChannelRequest
            {
                Id = "flow-app-channel",
                Name = "Flow",
                Description = "Flow app notifications",
                Importance = Plugin.LocalNotification.AndroidOption.AndroidImportance.Max
            });

            LoadApplication(new App());
            // Hands the launching intent to the plugin so a tap that started the app is handled;
            // later taps come through OnNewIntent.
            LocalNotificationCenter.NotifyNotificationTapped(Intent);

            // Only shows an alert when services are missing; startup carries on either way.
            IsPlayServicesAvailable();
            ConfigureNotifications();

            Firebase.Messaging.FirebaseMessaging.Instance.SubscribeToTopic("all");

            Window?.SetSoftInputMode(SoftInput.AdjustResize);
            AndroidBug5497Workaround.assistActivity(this);

            App.AppManager.TrackingManager.EnableFacebookTracking(Config.EnableFacebookTrackingAndroid);

            // The listener is attached before Start so no report is lost.
            anrWatchDog.SetANRListener(this);
            anrWatchDog.Start();

            // Runs last so the app and its managers exist before a tapped push payload is
            // processed.
            HandlePushNotification(Intent);
        }
        // Only RampingUp and RampingDown restart the animation, and the first argument is true for
        // RampingUp. Every other state leaves the animation untouched.
        void UpdatePipAnimation(object sender, StimulationSessionState state)
        {
            bool shouldStart = state == StimulationSessionState.RampingUp;
            bool shouldStop = state == StimulationSessionState.RampingDown;
            if (shouldStart || shouldStop) {
                pipStimulationAnimation?.StartAnimation(shouldStart, HeadsetRampTimeLeft, MeasuredCurrentRatio);
            }
        }

        void InflatePipView()
        {
            // With no session nothing is inflated, and the null-conditional calls on
            // pipStimulationAnimation elsewhere do nothing.
            var currentSession = App.AppManager.CurrentStimulationSession;
            if (currentSession == null) {
                return;
            }
            var inflater = LayoutInflater.FromContext(this);
            // Inflated with no parent, then stacked over the existing content at full width and
            // height by AddContentView.
            pipLayout = (RelativeLayout)inflater?.Inflate(Resource.Layout.pip_stimulation, null);
            AddContentView(pipLayout, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            pipStimulationAnimation = FindViewById<PipStimulationAnimation>(Resource.Id.pip_stimulation_animation);
            // These state handlers are removed again in DeflatePipView; they are added every time
            // picture-in-picture is entered.
            currentSession.StateChanged += UpdatePipAnimation;
            currentSession.StateChanged += UpdatePipAnimationText;
            currentSession.StimulationTimer.Elapsed += (sender, args) => {
                // Each timer tick copies the session's PercentDone into the view, reading
                // CurrentStimulationSession again at tick time.
                pipStimulationAnimation.StimulationPercentDone = App.AppManager.CurrentStimulationSession.PercentDone;
            };
        }

        void UpdatePipAnimationText(object sender, StimulationSessionState e)
        {
            // Finished shows its text and clears the picture-in-picture actions so no stop button
            // stays offered; both pause states share one text; any other state passes null to
            // clear the circle text.
            switch (e) {
                case StimulationSessionState.Finished:
                    pipStimulationAnimation?.ShowTextInCircle(Lang.Picture_In_Picture_Stimulation_Finished);
                    RemovePipActions();
                    break;
                case StimulationSessionState.Paused:
                case StimulationSessionState.PausedByUser:
                    pipStimulationAnimation?.ShowTextInCircle(Lang.Picture_In_Picture_Stimulation_Paused);
                    break;
                default:
                    pipStimulationAnimation?.ShowTextInCircle(null);
                    break;
            }
        }

        void DeflatePipView()
        {
            (pipLayout?.Parent as ViewGroup)?.RemoveView(pipLayout);
            if (App.AppManager.CurrentStimulationSession != null) {
                App.AppManager.CurrentStimulationSession.StateChanged -= UpdatePipAnimation;
                App.AppManager.CurrentStimulationSession.StateChanged -= UpdatePipAnimationText;
            }
            MainPage.Instance?.OnExitPiP();
            App.AppManager.TrackingManager.TrackExitPictureInPicture();
        }

        // Only sets the small icon resource used for local notifications.
        static void ConfigureNotifications()
        {
            Plugin.LocalNotifications.LocalNotificationsImplementation.NotificationIconId = Resource.Drawable.ic_notification;
        }

        void IsPlayServicesAvailable()
        {
            // Success skips the alert. A resolvable code shows the services' own error string; any
            // other code shows the localized "not supported" message.
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success) {
                UserDialogs.Instance.Alert(GoogleApiAvailability.Instance.IsUserResolvableError(resultCode)
                    ? GoogleApiAvailability.Instance.GetErrorString(resultCode)
                    : Lang.MainActivity_IsPlayServicesAvailable_Notifications_are_not_supported);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            ActivityResult?.Invoke(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials sees the result first, so its pending permission requests complete, then
            // the base class handles it.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnNewIntent(Intent intent)
        {
            // Same order as OnCreate: the plugin sees the tap, then the push payload is handled,
            // then base runs.
            LocalNotificationCenter.NotifyNotificationTapped(intent);
            HandlePushNotification(intent);
            base.OnNewIntent(intent);
        }

        void HandlePushNotification(Intent intent)
        {
            if (intent == null) {
                return;
            }

            // GetStringExtra gives null when the extra is absent; only a value that HasValue
            // accepts is forwarded.
            var strPushData = intent.GetStringExtra("overview_item");
            if (strPushData.HasValue()) {
                App.AppManager.NotificationManager.OnPushNotificationTapped(strPushData);
            }
        }

        public override void OnPictureInPictureModeChanged(bool isInPictureInPictureMode, Configuration newConfig)
        {
            base.OnPictureInPictureModeChanged(isInPictureInPictureMode, newConfig);

            if (isInPictureInPictureMode) {
                // A fresh receiver is registered on each entry, listening for the same action that
                // the picture-in-picture buttons broadcast.
                receiver = new PipBroadcastReceiver(this);
                RegisterReceiver(receiver, new IntentFilter("media_control"));
                InflatePipView();
                // Events raised before the view existed were missed, so the current state is
                // pushed once here. With no session, NotStarted is passed, which UpdatePipAnimation
                // ignores.
                UpdatePipAnimation(null, StimulationSession?.State ?? StimulationSessionState.NotStarted);
                // Offers one stop button whose broadcast carries control type 1; request code 2
                // identifies its PendingIntent.
                UpdatePictureInPictureActions(Resource.Drawable.ic_fluent_stop_24_filled, "stop", 1, 2);
            }
            else {
                DeflatePipView();
                // The null check keeps UnregisterReceiver from running when this branch is reached
                // with no registered receiver, and clearing the field keeps a repeat exit from
                // unregistering twice.
                if (receiver != null) {
                    UnregisterReceiver(receiver);
                    receiver = null;
                }
            }
        }

        protected override void OnUserLeaveHint()
        {
            base.OnUserLeaveHint();

            // Picture-in-picture is entered only when it is available, a session exists,
            // IsTingling is false, and the stimulation status is RampUp or CurrentHold.
            if (PlatformUtils.IsPipAvailable()
                && !App.AppManager.Headset.IsTingling
                && App.AppManager.CurrentStimulationSession != null) {
                if (App.AppManager.Headset.StimulationStatus == HeadsetStimulationStatus.RampUp
                    || App.AppManager.Headset.StimulationStatus == HeadsetStimulationStatus.CurrentHold) {
                    try {
                        // A new builder is made on each attempt and kept, so later action updates
                        // reuse the 1:1 ratio set here.
                        pipParamsBuilder = new PictureInPictureParams.Builder();

                        var pipMode = pipParamsBuilder.SetAspectRatio(new Rational(1, 1))?.Build();
                        if (pipMode == null)
                            return;

                        // When the system refuses the mode, neither MainPage nor tracking is told.
                        if (!EnterPictureInPictureMode(pipMode))
                            return;
                        MainPage.Instance?.OnEnterPiP();
                        App.AppManager.TrackingManager.TrackEnterPictureInPicture();
                    }
                    catch (Java.Lang.IllegalStateException e) {
                        System.Console.WriteLine(e.Message);
                        App.AppManager.TrackingManager.TrackError(e, true);
                    }
                }
            }
        }

        void UpdatePictureInPictureActions(
            [DrawableRes] int iconId,
            string text, in int controlType, in int request)
        {
            var actions = new List<RemoteAction>();

            // An immutable broadcast carrying action "media_control" and the control_type extra,
            // which the receiver registered on entering picture-in-picture gets.
            var intent = PendingIntent.GetBroadcast(
                this,
                request,
                new Intent("media_control").PutExtra("control_type", controlType),
                PendingIntentFlags.Immutable);

            var icon = Icon.CreateWithResource(this, iconId);

            if (intent != null && icon != null) {
                actions.Add(new RemoteAction(icon, text, text, intent));
            }

            // SetActions changes the builder itself, so the Build result here is discarded and the
            // Build on the next line carries the new actions.
            pipParamsBuilder?.SetActions(actions)?.Build();
            SetPictureInPictureParams(pipParamsBuilder?.Build() ?? throw new Java.Lang.NullPointerException());
        }

        public void RemovePipActions()
        {
            // An empty list replaces any earlier actions, removing the stop button.
            var actions = new List<RemoteAction>();
            pipParamsBuilder?.SetActions(actions)?.Build();
            SetPictureInPictureParams(pipParamsBuilder?.Build() ?? throw new Java.Lang.NullPointerException());
        }

        public void OnAppNotResponding(ANRError error)
        {
            // The watchdog's error is sent to tracking with the same true flag used for the
            // picture-in-picture failure.
            App.AppManager.TrackingManager.TrackError(error, true);
        }
    }
}
