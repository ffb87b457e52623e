/*
 * Sends the app's usage analytics to Segment through the statically imported Analytics client. The
 * constructor decides once whether sending is on, based on the write key, and builds one shared
 * options object: device, OS, app and locale context, an anonymous id kept across launches, and
 * the Facebook App Events integration turned off. Every public Track method builds a property or
 * trait dictionary and passes it to one of four private helpers at the bottom, which do nothing
 * while sending is off. UserId is set by signup, login and some migrations and cleared by logout;
 * events sent before any of these carry a null user id and only the anonymous id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Utils;
using Microsoft.AppCenter.Crashes;
using Segment;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Segment.Analytics;
using static Segment.Logger;

namespace ElraVo.Managers
{
    public class SegmentManager
    {
        /// <summary>
        /// Integration name used as the key in the options' integration map, both in the
        /// constructor and in EnableFacebookTracking.
        /// </summary>
        private const string FACEBOOK_APP_EVENTS = "Facebook App Events";
        /// <summary>
        /// Preferences key under which the generated anonymous id is stored, so the same id is
        /// reused on later launches.
        /// </summary>
        private const string ANONYMOUS_ID_KEY = "AnonymousId";

        /// <summary>
        /// Null until signup, login or a user migration sets it and again after logout; Identify
        /// calls are skipped while it is null.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Built once in the constructor and passed with every Track, Identify and Screen call, so
        /// its context, anonymous id and integration flags apply to all events.
        /// </summary>
        private readonly Segment.Model.Options options = new Segment.Model.Options();

        /// <summary>
        /// Only the constructor writes this; when false, the private helpers and TrackAppCrashed
        /// send nothing.
        /// </summary>
        private bool isEnabled = true;

        public SegmentManager(string segmentSourceWriteKey)
        {
            isEnabled = segmentSourceWriteKey.HasValue();

            // Initialize is only reached with a key that has a value; the rest of the constructor
            // still runs, so the options are complete even when sending is off.
            if (isEnabled)
                Initialize(segmentSourceWriteKey);

            var deviceModel = DeviceInfo.Model;
            var deviceBrand = DeviceInfo.Manufacturer;
            var deviceManufacturer = DeviceInfo.Manufacturer;
            // The OS name is the Xamarin.Forms runtime platform string rather than a DeviceInfo
            // value.
            var osName = Device.RuntimePlatform;
            var osVersion = DeviceInfo.VersionString;
            var appVersion = VersionTracking.CurrentVersion;
            // Needs an ILocalize implementation registered with DependencyService; the culture
            // name, such as "en-US", becomes the locale in the context.
            var locale = DependencyService.Get<ILocalize>().GetCurrentCultureInfo().Name;

            var context =
                new Segment.Model.Context()
                .Add("device", new Segment.Model.Dict
                {
                    { "model", deviceModel },
                    { "brand", deviceBrand },
                    { "manufacturer", deviceManufacturer },
                })
                .Add("os", new Segment.Model.Dict
                {
                    { "name", osName },
                    { "version", osVersion },
                })
                .Add("app", new Segment.Model.Dict
                {
                    { "version", appVersion }
                })
                .Add("locale", locale)
                .Add("direct", true)
            ;

            // Context, anonymous id and the Facebook flag all live on the shared options, so they
            // apply only to calls made after this constructor returns.
            options.SetContext(context);
            options.SetAnonymousId(GetAnonymousId());
            options.SetIntegration(FACEBOOK_APP_EVENTS, false);
        }

        /// <summary>
        /// Returns the stored id when one exists; otherwise it creates a new GUID, stores it, and
        /// returns it. Only the first launch, or a launch after the stored value is gone, produces
        /// a new id.
        /// </summary>
        private string GetAnonymousId()
        {
            var savedId = Preferences.Get(ANONYMOUS_ID_KEY, string.Empty);

            if (savedId.HasValue())
                return savedId;

            var anonId = Guid.NewGuid().ToString();
            Preferences.Set(ANONYMOUS_ID_KEY, anonId);

            return anonId;
        }

        /// <summary>
        /// Appends each dictionary entry to the message as " key: value,"; for example "start" with
        /// {mode: 1} becomes "start mode: 1,". A null dictionary leaves the message unchanged.
        /// </summary>
        private void Logging_Handler(Level level, string message, IDictionary<string, object> dictionary)
        {
            if (dictionary != null)
            {
                message = dictionary.Keys.Aggregate(
                    message,
                    (current, key) => current + $" {key}: {dictionary[key]},");
            }
        }

        /// <summary>
        /// Removes the entry written in the constructor before writing the new flag. Because the
        /// options object is shared, the choice applies to every later event, screen and identify
        /// call.
        /// </summary>
        public void EnableFacebookTracking(bool enableTracking)
        {
            options.Integrations.Remove(FACEBOOK_APP_EVENTS);
            options.SetIntegration(FACEBOOK_APP_EVENTS, enableTracking);
        }

        /// <summary>
        /// The "version" property gets the human-readable version and "build" gets the version
        /// argument; TrackAppUpdated and TrackAppOpened map their arguments the same way.
        /// </summary>
        public void TrackAppInstalled(string version, string humanReadableVersion)
        {
            Track("Application Installed", new Segment.Model.Properties
            {
                { "version", humanReadableVersion },
                { "build", version },
            });
        }

        public void TrackAppUpdated(string previousVersion, string previousHumanReadableVersion, string currentVersion, string currentHumanReadableVersion)
        {
            Track("Application Updated", new Segment.Model.Properties
            {
                { "previous_version", previousHumanReadableVersion },
                { "previous_build", previousVersion },
                { "version", currentHumanReadableVersion },
                { "build", currentVersion },
            });
        }

        /// <summary>
        /// Sends the open event and then identify traits for the same app details; the traits are
        /// only sent when a user id is set.
        /// </summary>
        public void TrackAppOpened(string platform, string appId, string version, string humanReadableVersion, bool fromBackground)
        {
            Track("Application Opened", new Segment.Model.Properties
            {
                { "platform", platform },
                { "app-id", appId },
                { "version", humanReadableVersion },
                { "build", version },
                { "from_background", fromBackground }
            });

            Identify(new Segment.Model.Traits
            {
                {"app-platform", platform},
                {"app-version", humanReadableVersion},
                {"app-build", version},
                {"appid", appId},
            });
        }

        public void TrackAppBackgrounded()
        {
            Track("Application Backgrounded");
        }

        /// <summary>
        /// Unlike the other methods, this one checks isEnabled itself, because Flush is called on
        /// the client directly. Flush sends queued events right away, which matters when the app
        /// may end soon after a crash.
        /// </summary>
        public void TrackAppCrashed()
        {
            if(isEnabled)
            {
                Track("Application Crashed");
                Client.Flush();
            }
        }

        /// <summary>
        /// UserId is set before tracking so both the signup event and the identify call use the new
        /// user. The email is sent as both the name and email traits.
        /// </summary>
        public void TrackUserSignup(string userId, string email)
        {
            UserId = userId;

            Track("user-signed-up", new Segment.Model.Properties());
            Identify(new Segment.Model.Traits
            {
                {"name", email},
                {"email", email},
            });
        }

        /// <summary>
        /// Same order as signup: the user id is set first so the login event and traits are sent
        /// under it. The traits also include the API base URL.
        /// </summary>
        public void TrackUserLogin(string userId, string email, string apiUrlBase)
        {
            UserId = userId;

            Track("user-login", new Segment.Model.Properties());
            Identify(new Segment.Model.Traits
            {
                {"name", email},
                {"email", email},
                {"api-url-base", apiUrlBase}
            });
        }

        /// <summary>
        /// The event is tracked before UserId is cleared, so the logout is recorded under the user
        /// who is leaving; swapping the two lines would send it without a user id.
        /// </summary>
        public void TrackUserLogout()
        {
            Track("user-logout", new Segment.Model.Properties());

            UserId = null;
        }

        /// <summary>
        /// The screen name is converted to kebab case and then has a trailing "-ios" and then a
        /// trailing "-android" taken off, so the same screen on both platforms is reported under
        /// one name.
        /// </summary>
        public void TrackScreenShown(string screenName)
        {
            var trackingName =
                screenName
                    .ToKebabCase()
                    .RemoveFromEnd("-ios")
                    .RemoveFromEnd("-android")
                    ;

            Screen(trackingName, new Segment.Model.Properties());
        }

        /// <summary>
        /// Index is nullable, and a null index is still added to the properties under "index".
        /// </summary>
        public void TrackSessionStatusChanged(string sessionKey, string status, int? index)
        {
            Track("session-status-changed", new Segment.Model.Properties
            {
                {"status", status},
                {"session", sessionKey},
                {"index", index},
            });
        }

        /// <summary>
        /// By default the exception also goes to App Center Crashes; pass false when it has already
        /// been reported there. The Segment event sends both the exception's full text and its
        /// stack trace.
        /// </summary>
        public void TrackError(Exception ex, bool appCenter = true)
        {
            if (appCenter)
            {
                Crashes.TrackError(ex);
            }

            Track("error", new Segment.Model.Properties
            {
                {"exception", ex.ToString()},
                {"stacktrace", ex.StackTrace},
            });
        }

        /// <summary>
        /// Prefixes the name, so "sync" is sent as "DEBUG: sync"; the caller's dictionary is passed
        /// on as it is.
        /// </summary>
        public void TrackDebugEvent(string eventName, Segment.Model.Properties data)
        {
            Track(
                "DEBUG: " + eventName,
                data);
        }

        /// <summary>
        /// Besides the event, the device id and firmware revision are stored as user traits, which
        /// each later stimulation overwrites.
        /// </summary>
        public void TrackStimulation(string deviceId, string deviceFirmwareRevision, float duration, string mode)
        {
            Track("stimulation", new Segment.Model.Properties
            {
                {"device", deviceId},
                {"device-firmware-revision", deviceFirmwareRevision},
                {"stimulation-duration", duration},
                {"mode", mode},
            });

            Identify(new Segment.Model.Traits
            {
                {"device", deviceId},
                {"device-firmware-revision", deviceFirmwareRevision},
            });
        }

        /// <summary>
        /// Uses the same properties and traits as TrackStimulation; only the event name tells
        /// clinic sessions apart.
        /// </summary>
        public void TrackStimulationInClinic(string deviceId, string deviceFirmwareRevision, float duration, string mode)
        {
            Track("stimulation-in-clinic", new Segment.Model.Properties
            {
                {"device", deviceId},
                {"device-firmware-revision", deviceFirmwareRevision},
                {"stimulation-duration", duration},
                {"mode", mode},
            });

            Identify(new Segment.Model.Traits
            {
                {"device", deviceId},
                {"device-firmware-revision", deviceFirmwareRevision},
            });
        }

        /// <summary>
        /// The traits use their own "tingle-" keys, so they do not overwrite the device traits set
        /// by the stimulation methods.
        /// </summary>
        public void TrackTingle(string deviceId, string deviceFirmwareRevision, float duration)
        {
            Track("tingle", new Segment.Model.Properties
            {
                { "device", deviceId },
                { "device-firmware-revision", deviceFirmwareRevision},
                { "stimulation-duration", duration },
            });

            Identify(new Segment.Model.Traits
            {
                {"tingle-device", deviceId},
                {"tingle-device-firmware-revision", deviceFirmwareRevision},
            });
        }

        public void TrackNotificationsAllowed(bool allowed)
        {
            Track(
                "notifications-allowed",
                new Segment.Model.Properties
                {
                    { "allowed", allowed }
                }
            );
        }

        public void TrackVideoStart(string videoId)
        {
            Track(
                "video-started",
                new Segment.Model.Properties
                {
                    {
                        "video-id", videoId
                    }
                }
            );
        }

        public void TrackVideoEnd(string videoId)
        {
            Track(
                "video-finished",
                new Segment.Model.Properties
                {
                    {
                        "video-id", videoId
                    }
                }
            );
        }

        /// <summary>
        /// The error code is sent twice: as its integer value and as the enum member name.
        /// </summary>
        public void TrackHeadsetError(string deviceId, HeadsetErrorCode errorCode, string message)
        {
            Track("headset-error",
                new Segment.Model.Properties
                {
                    { "device-id", deviceId },
                    { "error-code", (int)errorCode },
                    { "error-name", errorCode.ToString() },
                    { "message", message },
                }
            );

        }

        public void TrackHeadsetStatus(string deviceId, HeadsetStimulationStatus status)
        {
            Track("headset-status",
                new Segment.Model.Properties
                {
                    { "status", status.ToString() },
                    { "device-id", deviceId }
                }
            );
        }

        public void TrackHeadsetSeen(BasePeripheral device)
        {
            Track("headset-seen",
                new Segment.Model.Properties
                {
                    { "device-id", device.Id },
                    { "rssi", device.Rssi }
                }
            );
        }

        public void TrackHeadsetConnected(string deviceId, string deviceModel)
        {
            Track("headset-connected",
               new Segment.Model.Properties
               {
                   { "device-id", deviceId },
                   { "device-model", deviceModel }
               }
            );
        }

        /// <summary>
        /// The timestamp is formatted with the default ToString, so its text follows the device
        /// culture.
        /// </summary>
        public void TrackAskToRate(DateTimeOffset lastTimeAsked)
        {
            Track(
               "ask-to-rate",
               new Segment.Model.Properties
               {
                    { "last-time-asked", lastTimeAsked.ToString() }
               }
           );
        }

        /// <summary>
        /// The date is formatted with the current culture, so the same day gives different strings
        /// on devices with different locales.
        /// </summary>
        public void TrackUpdatedDayInActivityChart(DateTime day)
        {
            Track(
                "updated-day-in-activity-chart",
                new Segment.Model.Properties
                {
                    { "entry-date-time", day.ToString(CultureInfo.CurrentCulture) }
                }
            );
        }

        /// <summary>
        /// The battery byte is sent as text, so a level of 87 arrives as "87"; the stop event below
        /// does the same.
        /// </summary>
        public void TrackStimulationStartBatteryLevel(string headsetDeviceSerialNumber, byte batteryLevel)
        {
            Track(
                "stimulation-start-battery-level",
                new Segment.Model.Properties
                {
                    { "device-id", headsetDeviceSerialNumber },
                    { "battery-level", batteryLevel.ToString() }
                }
            );
        }

        public void TrackStimulationStopBatteryLevel(string headsetDeviceSerialNumber, byte batteryLevel)
        {
            Track(
                "stimulation-stop-battery-level",
                new Segment.Model.Properties
                {
                    { "device-id", headsetDeviceSerialNumber },
                    { "battery-level", batteryLevel.ToString() }
                }
            );
        }

        public void TrackShareAppClicked()
        {
            Track("share-app-button-clicked");
        }

        public void TrackHeadsetInformationClicked()
        {
            Track("headset-information-button-clicked");
        }

        public void TrackBatteryLowInfoShown()
        {
            Track("battery-low-info-shown");
        }

        public void TrackStimulationNotAllowed(string reason, string headsetSerialNumber, string headsetFirmwareRevision)
        {
            Track("stimulation-not-allowed",
                new Segment.Model.Properties
                {
                    { "reason", reason },
                    { "headset-serial-number", headsetSerialNumber },
                    { "headset-firmware-revision", headsetFirmwareRevision },
                }
            );
        }

        public void TrackAddToCalendarQuestion(bool answer)
        {
            Track("add-to-calendar-question",
                new Segment.Model.Properties
                {
                    { "answer", answer }
                }
            );
        }

        public void TrackEnterPictureInPicture()
        {
            Track("enter-picture-in-picture");
        }

        public void TrackExitPictureInPicture()
        {
            Track("exit-picture-in-picture");
        }

        /// <summary>
        /// All the migration events share the name "migrating-data" and are told apart by the
        /// "data" property. This one and the user-settings and auth-token ones set UserId first, so
        /// the event and any later calls use the migrated user.
        /// </summary>
        public void TrackMigratingCurrentUserToV2(string userId)
        {
            UserId = userId;

            Track("migrating-data",
                  new Segment.Model.Properties
                  {
                      { "data", "current-user" },
                      { "to-version", "v2" },
                  }
            );
        }

        public void TrackMigratingUserSettingsToV2(string userId)
        {
            UserId = userId;

            Track("migrating-data",
                  new Segment.Model.Properties
                  {
                      { "data", "user-settings" },
                      { "to-version", "v2" },
                  }
            );
        }

        /// <summary>
        /// Does not change UserId, so the event goes out under whichever user id, if any, is set at
        /// that moment.
        /// </summary>
        public void TrackMigratingActivityChartToV2()
        {
            Track(
                "migrating-data",
                  new Segment.Model.Properties
                  {
                      { "data", "activity-chart" },
                      { "to-version", "v2" },
                  }
            );
        }

        public void TrackMigratingAuthTokenToV2(string userId)
        {
            UserId = userId;

            Track("migrating-data",
                  new Segment.Model.Properties
                  {
                      { "data", "auth-token" },
                      { "to-version", "v2" },
                  }
            );
        }

        /// <summary>
        /// The started, updated and failed firmware events use the same device and revision keys,
        /// so they can be matched; only the failure adds an error.
        /// </summary>
        public void TrackHeadsetFirmwareUpdateStarted(string serialNumber, string fromRevision, string toRevision)
        {
            Track("headset-firmware-update-started",
                new Segment.Model.Properties
                {
                    { "device-id", serialNumber },
                    { "from-revision", fromRevision },
                    { "to-revision", toRevision },
                }
            );
        }

        public void TrackHeadsetFirmwareUpdated(string serialNumber, string fromRevision, string toRevision)
        {
            Track("headset-firmware-updated",
                new Segment.Model.Properties
                {
                    { "device-id", serialNumber },
                    { "from-revision", fromRevision },
                    { "to-revision", toRevision },
                }
            );
        }

        public void TrackHeadsetFirmwareUpdateFailed(string serialNumber, string fromRevision, string toRevision, string error)
        {
            Track("headset-firmware-update-failed",
                new Segment.Model.Properties
                {
                    { "device-id", serialNumber },
                    { "from-revision", fromRevision },
                    { "to-revision", toRevision },
                    { "error", error },
                }
            );
        }

        /// <summary>
        /// Only the target revision is sent; no device id is included.
        /// </summary>
        public void TrackHeadsetFirmwareRecoveryStarted(string toRevision)
        {
            Track("headset-firmware-recovery-started",
                new Segment.Model.Properties
                {
                    { "to-revision", toRevision },
                }
            );
        }

        public void TrackClinicInvitationResponse(string clinicName, bool accepted)
        {
            Track(
                "clinic-invitation-response",
                new Segment.Model.Properties {
                    { "clinic-name", clinicName },
                    { "accepted", accepted },
                }
            );
        }

        public void TrackShareClinicClicked()
        {
            Track("share-clinic-button-clicked");
        }

        public void TrackPushNotificationOpened(string type)
        {
            Track(
                "push-notification-opened",
                new Segment.Model.Properties
                {
                    { "notification-type", type },
                }
            );
        }

        public void TrackFlownautsInvitationResponse(bool accepted)
        {
            Track(
                "flownauts-invitation-response",
                new Segment.Model.Properties {
                    { "accepted", accepted }
                }
            );
        }

        public void TrackUpNextCardRemoved(string cardType)
        {
            Track(
                "up-next-card-removed",
                new Segment.Model.Properties {
                    { "card-type", cardType },
                }
            );
        }

        public void TrackScreenResolution(int pixelWidth, int pixelHeight, int logicalWidth, int logicalHeight)
        {
            Track(
                "screen-resolution",
                new Segment.Model.Properties {
                    { "pixel-width", pixelWidth },
                    { "pixel-height", pixelHeight },
                    { "logical-width", logicalWidth },
                    { "logical-height", logicalHeight },
                }
            );
        }

        /// <summary>
        /// The seconds left go under "session-time-left", and the event duration under
        /// "current-event-duration".
        /// </summary>
        public void TrackStimulationTimeSafeguardActivated(double secondsLeft, double eventDuration)
        {
            Track(
                "stimulation-time-safeguard-activated",
                new Segment.Model.Properties {
                    { "session-time-left", secondsLeft},
                    { "current-event-duration", eventDuration },
                }
            );
        }

        /// <summary>
        /// These helpers are the only path to the client for events, identifies and screens. Each
        /// returns quietly while sending is off and passes the shared options, so a null UserId is
        /// sent together with the anonymous id.
        /// </summary>
        private void Track(string eventName)
        {
            if (isEnabled)
            {
                Client.Track(UserId, eventName, options);
            }
        }

        private void Track(string eventName, IDictionary<string, object> properties)
        {
            if (isEnabled)
            {
                Client.Track(UserId, eventName, properties, options);
            }
        }

        /// <summary>
        /// Identify also needs a user id; without one the traits are dropped rather than sent
        /// anonymously.
        /// </summary>
        private void Identify(IDictionary<string, object> traits)
        {
            if (isEnabled && UserId != null)
            {
                Client.Identify(UserId, traits, options);
            }
        }

        private void Screen(string name, IDictionary<string, object> properties)
        {
            if (isEnabled)
            {
                Client.Screen(UserId, name, properties, options);
            }
        }
    }
}
