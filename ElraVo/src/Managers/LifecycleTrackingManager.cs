/*
 * Sends install, update, open, background and crash events to SegmentManager. Preferences keep the
 * last started version and its human-readable form between runs, and these drive the install and
 * update decisions.
 */
using System;
using Xamarin.Essentials;

namespace ElraVo.Managers
{
        public class LifecycleTrackingManager
    {
        private const string LAST_STARTED_VERSION = "LastStartedVersion";
        private const string LAST_STARTED_HUMAN_READABLE_VERSION = "LastStartedHumanReadableVersion";
        
        private readonly SegmentManager trackingManager;

        public LifecycleTrackingManager(SegmentManager trackingManager)
        {
            this.trackingManager = trackingManager;
            // The crash handler stays subscribed for the rest of the process, and each new
            // instance adds another subscription.
            AppDomain.CurrentDomain.UnhandledException += CrashHandler;
        }

        /// <summary>
        /// Call this when the app has gone from a background/stopped state to the foreground.
        /// </summary>
        public void OnApplicationOpened(string platform, string appId, string currentVersion, string currentHumanReadableVersion, bool fromBackground)
        {
            // Install and update are never both tracked on one open, because IsUpdated returns
            // false while no version is stored.
            if (IsNewInstall())
            {
                trackingManager.TrackAppInstalled(currentVersion, currentHumanReadableVersion);
            }

            if (IsUpdated(currentVersion))
            {
                // The previous versions are read before lines below overwrite them. Example: with
                // stored "41" and current "42", this tracks an update from 41 to 42.
                trackingManager.TrackAppUpdated(Preferences.Get(LAST_STARTED_VERSION, ""), Preferences.Get(LAST_STARTED_HUMAN_READABLE_VERSION, ""), 
                    currentVersion, currentHumanReadableVersion);
            }

            trackingManager.TrackAppOpened(platform, appId, currentVersion, currentHumanReadableVersion, fromBackground);
            // Stored after every open, including opens from the background.
            Preferences.Set(LAST_STARTED_VERSION, currentVersion);
            Preferences.Set(LAST_STARTED_HUMAN_READABLE_VERSION, currentHumanReadableVersion);
        }

        /// <summary>
        /// Call when the app goes to the background, or is closed. Use OnPause in android and DidEnterBackground in iOS
        /// </summary>
        public void OnApplicationBackgrounded()
        {
            trackingManager.TrackAppBackgrounded();
        }

        /// <summary>
        /// AppDomain.CurrentDomain.UnhandledException catch-all
        /// </summary>
        private void CrashHandler(object sender, UnhandledExceptionEventArgs args)
        {
            trackingManager.TrackAppCrashed();
        }

        private bool IsNewInstall()
        {
            return !Preferences.ContainsKey(LAST_STARTED_VERSION);
        }

        /// <summary>
        /// Returns false when no version is stored. Otherwise the versions are compared as
        /// integers, so the same or a lower version is not an update, and a version that is not an
        /// integer throws.
        /// </summary>
        private bool IsUpdated(string currentVersion)
        {
            if (!Preferences.ContainsKey(LAST_STARTED_VERSION))
            {
                return false;
            }

            var lastStartedVersion = Preferences.Get(LAST_STARTED_VERSION, "0");
            return (Int32.Parse(currentVersion) > Int32.Parse(lastStartedVersion));
        }
    }
}
