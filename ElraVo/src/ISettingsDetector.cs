/*
 * Declares the platform checks for BLE permission, location needs, picture-in-picture and local
 * notifications; each platform project implements them.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ElraVo
{
    /// <summary>
    /// Platform permissions and features, implemented by each platform project.
    /// </summary>
    public interface ISettingsDetector
    {
        Task<PermissionStatus> CheckBlePermissionStatus();

        Task<PermissionStatus> RequestBlePermission();

        bool NeedLocationPermissionForBle();

        string GetLocationDeniedMessage();

        bool HasPictureInPictureFeature();

        /// <summary>
        /// Reports the three-state NotificationPermission, while AskLocalNotificationPermission
        /// answers only with a bool.
        /// </summary>
        Task<NotificationPermission> AreLocalNotificationsEnabled();

        Task<bool> AskLocalNotificationPermission();
    }
}
