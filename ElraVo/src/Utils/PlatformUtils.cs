using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.Utils
{
    public static class PlatformUtils
    {

        public static bool IsOldAndroid()
        {
            // Checks only the major OS version and does not test the platform, so on iOS it
            // compares the iOS version.
            return DeviceInfo.Version.Major < 9;
        }

        /// <summary>
        /// Checks if we can show picture in picture with the current device and app configuration.
        /// </summary>
        public static bool IsPipAvailable()
        {
            // All three must hold: OS major 8 or later, the platform feature reported by the
            // dependency service, and the app config switch.
            return DeviceInfo.Version.Major >= 8
                    && DependencyService.Get<ISettingsDetector>().HasPictureInPictureFeature()
                    && Config.AllowPiP;
        }

        public static bool AllowStimulationInBackground()
        {
            return Device.RuntimePlatform == Device.iOS && Config.AllowStimulationInBackground;
        }

        public static bool IsNewLetsEncryptHostCertAvailable()
        {
            // iOS always passes; elsewhere 7.1.1 or newer. The minor and build tests are
            // independent, so 7.2.0 fails because build 0 is below 1.
            return Device.RuntimePlatform == Device.iOS
                || DeviceInfo.Version.Major > 7
                || (DeviceInfo.Version.Major == 7 && DeviceInfo.Version.Minor >= 1 && DeviceInfo.Version.Build >= 1);
        }
    }
}
