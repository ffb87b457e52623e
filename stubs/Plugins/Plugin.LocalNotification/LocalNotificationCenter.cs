// Stand-in for Plugin.LocalNotification's LocalNotificationCenter: keeps the shown and scheduled requests in the data folder; the host reports taps.
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.EventArgs;
using Stubs;

namespace Plugin.LocalNotification
{
    public static class LocalNotificationCenter
    {
        private const string FileName = "localnotifications.json";

        private static readonly NotificationService service = new NotificationService();

        private static HashSet<NotificationCategory> categories = new HashSet<NotificationCategory>();

        public static INotificationService Current => service;

        /// <summary>
        /// The requests shown or scheduled and not cancelled, in the order they were shown. A request
        /// shown again under the same NotificationId replaces the earlier one.
        /// </summary>
        public static IReadOnlyList<NotificationRequest> Requests
        {
            get
            {
                lock (service)
                    return DataFolder.Load<List<NotificationRequest>>(FileName);
            }
        }

        /// <summary>
        /// The categories the app registered; a request offers the actions of the category of its CategoryType.
        /// </summary>
        public static IReadOnlyCollection<NotificationCategory> Categories => categories;

        /// <summary>
        /// Raised whenever a request is shown or cancelled.
        /// </summary>
        public static event Action RequestsChanged;

        /// <summary>
        /// The host reports a tap on the notification with this id, on the action button with this
        /// ActionId; raises NotificationActionTapped. False when no such request is kept.
        /// </summary>
        public static bool ReportTapped(int notificationId, int actionId)
        {
            if (!Requests.Any(r => r.NotificationId == notificationId))
                return false;

            service.RaiseTapped(new NotificationActionEventArgs { ActionId = actionId });
            return true;
        }

        /// <summary>
        /// One channel serves every notification here, so a requested channel needs nothing.
        /// </summary>
        public static bool CreateNotificationChannel(NotificationChannelRequest request = null)
        {
            return true;
        }

        /// <summary>
        /// Android hands in the intent that started or resumed its activity. The stand-in's intents carry
        /// no notification (taps come through ReportTapped), so this finds none and returns false.
        /// </summary>
        public static bool NotifyNotificationTapped(object intent)
        {
            return false;
        }

        private class NotificationService : INotificationService
        {
            public event NotificationActionTappedEventHandler NotificationActionTapped;

            public event NotificationReceivedEventHandler NotificationReceived;

            public Task<bool> Show(NotificationRequest request)
            {
                Change(requests =>
                {
                    requests.RemoveAll(r => r.NotificationId == request.NotificationId);
                    requests.Add(request);
                });
                return Task.FromResult(true);
            }

            public bool Cancel(params int[] notificationIdList)
            {
                Change(requests => requests.RemoveAll(r => notificationIdList.Contains(r.NotificationId)));
                return true;
            }

            public void RegisterCategoryList(HashSet<NotificationCategory> categoryList)
            {
                categories = categoryList;
            }

            public void RaiseTapped(NotificationActionEventArgs e)
            {
                NotificationActionTapped?.Invoke(e);
            }

            private void Change(Action<List<NotificationRequest>> change)
            {
                lock (this)
                {
                    var requests = DataFolder.Load<List<NotificationRequest>>(FileName);
                    change(requests);
                    DataFolder.Save(FileName, requests);
                }
                RequestsChanged?.Invoke();
            }
        }
    }

    public interface INotificationService
    {
        event NotificationActionTappedEventHandler NotificationActionTapped;

        event NotificationReceivedEventHandler NotificationReceived;

        /// <summary>
        /// Shows the request, or schedules it when its Schedule has a NotifyTime.
        /// </summary>
        Task<bool> Show(NotificationRequest request);

        bool Cancel(params int[] notificationIdList);

        void RegisterCategoryList(HashSet<NotificationCategory> categoryList);
    }
}
