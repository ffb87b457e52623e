/*
 * Holds app-wide settings as static fields: service base addresses, analytics and crash-reporting
 * keys, a support address, and switches that show or hide features. Two website links are lazy, so
 * their localized text is read from Lang on first access rather than when the class initializes.
 */
using System;
using ElraVo.Localization;

namespace ElraVo
{
    public static class Config
    {
        /// <summary>
        /// The fields are plain mutable statics rather than constants, so any code can reassign
        /// them at runtime.
        /// </summary>
        public static string MainApiUrl = "https://api.headset-vendor.example/";
        public static string TicketApiUrl = "https://tickets-dev.headset-vendor.example/";
        public static string SegmentToken = "SEGMENT_WRITE_KEY";
        public static string AndroidAppCenterToken = "ANDROID_APPCENTER_SECRET";
        public static string iOSAppCenterToken = "IOS_APPCENTER_SECRET";

        public static bool ShowFacebookCommunityLink = true;
        public static bool ShowShop = true;
        public static bool ShowChatSessionsStats = true;
        public static string SupportEmail = "support@headset-vendor.example";
        /// <summary>
        /// The lookup runs on the first read of Value, and that result is then kept for every later
        /// read.
        /// </summary>
        public static Lazy<string> ContactUsUrl = new Lazy<string>(() => Lang.WebsiteContactUsUrl);
        public static Lazy<string> SourcesUrl = new Lazy<string>(() => Lang.WebsiteSourcesUrl);
        public static bool AllowPiP = true;
        public static bool AllowStimulationInBackground = true;
        public static bool ShowOnboarding = true;
        public static bool EnableFacebookTrackingIOS = false;
        public static bool EnableFacebookTrackingAndroid = true;
        public static bool ShowShareButton = true;
        public static bool ShowResetStimulationScheduleUi = true;
        public static bool ShowClinicConnection = true;
        public static bool ShowFlownautsUi = true;
        public static bool ShowScientificSources = true;
        
        /// <summary>
        /// Switches for activity charts and per-program stimulation progress.
        /// </summary>
        public static bool ShowActivityCharts = true;
        public static bool ShowStimulationProgressInProgramOverview = false;
        
        public static bool ShowPrivacyPolicy = true;
        public static bool ShowHelplines = true;
        public static bool ShowStimulationGuide = true;
        public static bool ShowArchive = true;
    }
}
