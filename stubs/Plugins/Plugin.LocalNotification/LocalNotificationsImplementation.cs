// Stand-in for Xam.Plugins.Notifier (Plugin.LocalNotifications): the small icon id Android sets for its notifications.
namespace Plugin.LocalNotifications
{
    public static class LocalNotificationsImplementation
    {
        public static int NotificationIconId { get; set; }
    }
}
