// Stand-in for Plugin.LocalNotification's request, category, event and option types: the members the app sets and reads.
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;

namespace Plugin.LocalNotification
{
    public class NotificationRequest
    {
        public int NotificationId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public NotificationCategoryType CategoryType { get; set; }

        public NotificationRequestSchedule Schedule { get; } = new NotificationRequestSchedule();

        public AndroidOptions Android { get; } = new AndroidOptions();

        public iOSOptions iOS { get; } = new iOSOptions();
    }

    public class NotificationRequestSchedule
    {
        /// <summary>
        /// Null shows the notification at once.
        /// </summary>
        public DateTime? NotifyTime { get; set; }
    }

    /// <summary>
    /// None is the category of a request that sets none.
    /// </summary>
    public enum NotificationCategoryType
    {
        None,
        Alarm,
        Status
    }

    public class NotificationCategory
    {
        public NotificationCategory(NotificationCategoryType categoryType)
        {
            CategoryType = categoryType;
        }

        public NotificationCategoryType CategoryType { get; }

        public HashSet<NotificationAction> ActionList { get; set; } = new HashSet<NotificationAction>();
    }

    public class NotificationAction
    {
        public NotificationAction(int actionId)
        {
            ActionId = actionId;
        }

        public int ActionId { get; }

        public string Title { get; set; }

        public iOSAction iOS { get; } = new iOSAction();
    }
}

namespace Plugin.LocalNotification.EventArgs
{
    public delegate void NotificationActionTappedEventHandler(NotificationActionEventArgs e);

    public delegate void NotificationReceivedEventHandler(NotificationEventArgs e);

    public class NotificationEventArgs : System.EventArgs
    {
    }

    public class NotificationActionEventArgs : NotificationEventArgs
    {
        public int ActionId { get; set; }
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    public class AndroidOptions
    {
        public AndroidIcon IconSmallName { get; set; }

        public string ChannelId { get; set; }

        public AndroidPriority Priority { get; set; }
    }

    public class AndroidIcon
    {
        public AndroidIcon(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; }
    }

    public enum AndroidPriority
    {
        Default,
        High
    }

    public class NotificationChannelRequest
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public AndroidImportance Importance { get; set; }
    }

    public enum AndroidImportance
    {
        Default,
        Max
    }
}

namespace Plugin.LocalNotification.iOSOption
{
    public class iOSOptions
    {
        public iOSPriority Priority { get; set; }
    }

    public enum iOSPriority
    {
        Default,
        High,
        TimeSensitive
    }

    public class iOSAction
    {
        public iOSActionType Action { get; set; }
    }

    public enum iOSActionType
    {
        None
    }
}
