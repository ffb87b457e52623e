/*
 * Decides Bluetooth LE scanning permissions by Android version. From API 31 (S), the BluetoothScan
 * and BluetoothConnect runtime permissions in BlePermission are checked and requested. Below that,
 * location permission is used and location services must also be on. The P (API 28) split only
 * changes how the location setting is read. GetLocationDeniedMessage follows the same branches to
 * choose a localized explanation, and the class also reports picture-in-picture support and
 * notification status.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using ElraVo.Localization;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Xamarin.Forms;

[assembly: Dependency(typeof(ElraVo.Droid.SettingsDetector))]
namespace ElraVo.Droid
{
    public class SettingsDetector: ISettingsDetector
    {
        public async Task<PermissionStatus> CheckBlePermissionStatus()
        {
            // From S on, whether location services are on is not consulted.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                return await Permissions.CheckStatusAsync<BlePermission>();
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                // With location off, Denied is returned without reading the permission status, so
                // a granted permission still reports Denied.
                if (!IsLocationEnabledApiLevel28And29())
                {
                    return PermissionStatus.Denied;
                }

                return await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            }
            else
            {
                if (!IsLocationEnabledApiLevel27AndOlder())
                {
                    return PermissionStatus.Denied;
                }

                return await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            }
        }

        private bool IsLocationEnabledApiLevel28And29()
        {
            LocationManager lm = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
            // A missing LocationManager is treated as location enabled.
            return lm?.IsLocationEnabled ?? true;
        }

        private bool IsLocationEnabledApiLevel27AndOlder()
        {
            try
            {
                int locationMode = Settings.Secure.GetInt(Android.App.Application.Context.ContentResolver, "location_mode");
                // Mode 0 means location is off, and any other mode counts as on.
                return locationMode != 0;
            } 
            catch (Settings.SettingNotFoundException e)
            {
                System.Console.WriteLine(e);
            }

            // This is reached only when the setting is missing, which is treated as location
            // enabled.
            return true;
        }

        public async Task<PermissionStatus> RequestBlePermission()
        {
            // Uses the same S boundary as CheckBlePermissionStatus, so requesting and checking
            // target the same permission set.
            if (NeedLocationPermissionForBle())
            {
                return await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            else
            {
                return await Permissions.RequestAsync<BlePermission>();
            }
        }

        public bool NeedLocationPermissionForBle()
        {
            return Build.VERSION.SdkInt < BuildVersionCodes.S;
        }

        public string GetLocationDeniedMessage()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                return Lang.HeadsetConnectModal_CanStartScanning_The_app_needs_bluetooth;
            }
            else
            {
                // Uses the same P split as CheckBlePermissionStatus, so the message matches why
                // that check returned Denied.
                bool isLocationEnabled = Build.VERSION.SdkInt >= BuildVersionCodes.P ?
                    IsLocationEnabledApiLevel28And29() : IsLocationEnabledApiLevel27AndOlder();

                if (!isLocationEnabled)
                {
                    return Lang.HeadsetConnectModal_CanStartScanning_The_app_needs_location_information;
                }
                else
                {
                    return Lang.HeadsetConnectModal_CanStartScanning_The_app_needs_location_permissions;
                }
            }
        }

        public bool HasPictureInPictureFeature()
        {
            return Android.App.Application.Context.PackageManager?.HasSystemFeature("android.software.picture_in_picture") ?? false;
        }

        public Task<NotificationPermission> AreLocalNotificationsEnabled()
        {
            var areEnabled = NotificationManagerCompat.From(Android.App.Application.Context).AreNotificationsEnabled();
            // The status is read synchronously and wrapped in an already completed task.
            var result = areEnabled ? NotificationPermission.Authorized : NotificationPermission.Denied;
            return Task.FromResult(result);
        }

        public Task<bool> AskLocalNotificationPermission()
        {
            // Reports true without showing any prompt.
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Both entries are flagged as runtime permissions, so Xamarin.Essentials checks and requests
    /// them at runtime rather than relying only on the manifest.
    /// </summary>
    public class BlePermission : BasePlatformPermission
    {
        // google play references: https://support.google.com/googleplay/android-developer/answer/10467955?hl=en#zippy=%2Cpermission-policy-examples
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var permissions = new System.Collections.Generic.List<(string androidPermission, bool isRuntime)>()
                {
                    (global::Android.Manifest.Permission.BluetoothScan, true),
                    (global::Android.Manifest.Permission.BluetoothConnect, true),
                };

                return permissions.ToArray();
            }
        }
    }
}
