/*
 * Shows, replaces and cancels the local notifications for a stimulation session through
 * Plugin.LocalNotification, and turns taps on them and on push payloads into events that other
 * code subscribes to. RegisterNotificationActions has to run before the pause button can do
 * anything: it registers the Alarm category that carries the button and attaches the plugin's tap
 * handler. The three Show methods use one notification id, so each replaces the one before it, and
 * a single Cancel clears whichever is showing. Each Show first asks ISettingsDetector for the
 * permission state and quietly does nothing unless it is Authorized.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Api.V2;
using ElraVo.Models;
using Newtonsoft.Json;
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.EventArgs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.Managers
{
    public class NotificationManager
    {
        /// <summary>
        /// All three stimulation notifications use this id, so showing one replaces another and
        /// CancelBackgroundStimulationNotification clears any of them.
        /// </summary>
        private const int NOTIFICATION_ID_BACKGROUND_STIMULATION = 1;
        /// <summary>
        /// Id of the pause button inside the Alarm category;
        /// NotificationCenter_NotificationActionTapped matches taps against it.
        /// </summary>
        private const int NOTIFICATION_ACTION_PAUSE = 1;
        /// <summary>
        /// Seconds added to the current time to get the scheduled show time of the background
        /// notification.
        /// </summary>
        private const int NOTIFICATION_DELAY_BACKGROUND_STIMULATION = 3;
        public const string OVERVIEW_ITEM_KEY = "overview_item";
        /// <summary>
        /// Raised when the pause button is tapped; subscribers carry out the actual pause.
        /// </summary>
        public event System.Action PauseStimulationAction;
        public delegate void PaymentFailedNotificationEventHandler(string orderUrl, string cancellationUrl);
        /// <summary>
        /// Raised with the order and cancellation URLs taken from a "subscription-payment-failed"
        /// push payload.
        /// </summary>
        public event PaymentFailedNotificationEventHandler PaymentFailedNotificationTapped;
        public event System.Action AdherenceAlertNotificationTapped;

        /// <summary>
        /// Each call attaches the handlers again, so calling this twice would raise
        /// PauseStimulationAction twice for a single tap.
        /// </summary>
        public void RegisterNotificationActions()
        {
            RegisterBackgroundStimulationNotificationActions();
        }

        private void RegisterBackgroundStimulationNotificationActions()
        {
            // Only notifications with the Alarm category show the pause button; the paused and
            // finished notifications use Status, so they show no button.
            LocalNotificationCenter.Current.RegisterCategoryList(
                new HashSet<NotificationCategory>(
                    new List<NotificationCategory>
                    {
                        new(NotificationCategoryType.Alarm)
                        {
                            ActionList = new HashSet<NotificationAction>(
                                new List<NotificationAction>
                                {
                                    new(NOTIFICATION_ACTION_PAUSE)
                                    {
                                        Title = Localization.Lang.StimulationNotification_PauseAction,
                                        iOS = { Action = Plugin.LocalNotification.iOSOption.iOSActionType.None }
                                    },
                                }
                            )
                        },
                    }
                )
            );

            LocalNotificationCenter.Current.NotificationActionTapped += NotificationCenter_NotificationActionTapped;
            LocalNotificationCenter.Current.NotificationReceived += NotificationCenter_NotificationReceived;
        }

        public async Task ShowBackgroundStimulationNotification()
        {
            // A state of NotDetermined or Denied returns here without scheduling and without
            // prompting the user.
            if (!await NotificationsAllowed()) return;

            var request = new NotificationRequest()
            {
                NotificationId = NOTIFICATION_ID_BACKGROUND_STIMULATION,
                CategoryType = NotificationCategoryType.Alarm,
                Title = Localization.Lang.BackgroundStimulationNotification_Title,
                Description = Localization.Lang.BackgroundStimulationNotification_Description,
                Schedule = { NotifyTime = DateTime.Now + TimeSpan.FromSeconds(NOTIFICATION_DELAY_BACKGROUND_STIMULATION) },
                iOS = { Priority = Plugin.LocalNotification.iOSOption.iOSPriority.TimeSensitive }
            };

            await LocalNotificationCenter.Current.Show(request);
        }

        public async Task ShowStimulationPausedNotification()
        {
            if (!await NotificationsAllowed()) return;

            var request = new NotificationRequest()
            {
                NotificationId = NOTIFICATION_ID_BACKGROUND_STIMULATION,
                CategoryType = NotificationCategoryType.Status,
                Title = Localization.Lang.StimulationPausedNotification_Title,
                Description = Localization.Lang.StimulationPausedNotification_Description,
                iOS = { Priority = Plugin.LocalNotification.iOSOption.iOSPriority.TimeSensitive }
            };

            await LocalNotificationCenter.Current.Show(request);
        }

        public async Task ShowStimulationFinishedNotification()
        {
            if (!await NotificationsAllowed()) return;

            var request = new NotificationRequest()
            {
                NotificationId = NOTIFICATION_ID_BACKGROUND_STIMULATION,
                CategoryType = NotificationCategoryType.Status,
                Title = Localization.Lang.StimulationFinishedNotification_Title,
                Description = Localization.Lang.StimulationFinishedNotification_Description,
                iOS = { Priority = Plugin.LocalNotification.iOSOption.iOSPriority.TimeSensitive }
            };

            await LocalNotificationCenter.Current.Show(request);
        }

        public void CancelBackgroundStimulationNotification()
        {
            // Removes whichever of the three stimulation notifications currently holds the shared
            // id.
            LocalNotificationCenter.Current.Cancel(NOTIFICATION_ID_BACKGROUND_STIMULATION);
        }

        /// <summary>
        /// itemString is the JSON form of a TreatmentProgramItemModel. Only JsonException is
        /// caught; a payload that parses to null returns without being tracked.
        /// </summary>
        public void OnPushNotificationTapped(string itemString)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<TreatmentProgramItemModel>(itemString);

                if (item == null)
                    return;

                // Every parsed payload is tracked by its Type before dispatch, including types
                // that no branch below handles.
                App.AppManager.TrackingManager.TrackPushNotificationOpened(item.Type);

                // Without Meta the tap is still tracked but no event is raised.
                if (item.Type == "subscription-payment-failed" && item.Meta != null)
                    PaymentFailedNotificationTapped?.Invoke(item.Meta.OrderUrl, item.Meta.CancellationUrl);

                if (item.Type == "adherence-alert")
                    AdherenceAlertNotificationTapped?.Invoke();
            }

            catch (JsonException ex)
            {
                App.AppManager.TrackingManager.TrackError(ex, true);
            }
        }

        #region Notification Actions

        private void NotificationCenter_NotificationActionTapped(NotificationActionEventArgs e)
        {
            // Taps on other action ids are ignored.
            if (e.ActionId == NOTIFICATION_ACTION_PAUSE)
            {
                PauseStimulationAction?.Invoke();
            }
        }

        private void NotificationCenter_NotificationReceived(NotificationEventArgs e)
        {
        }

        #endregion

        private async Task<bool> NotificationsAllowed()
        {
            // Gives true only for Authorized; every other permission state gives false.
            return (await DependencyService.Get<ISettingsDetector>().AreLocalNotificationsEnabled()) == NotificationPermission.Authorized;
        }

        /// <summary>
        /// Returns true whenever a dialog was shown (NotDetermined or Denied), whatever the user
        /// chose, and false for any other state, such as Authorized.
        /// </summary>
        public async Task<bool> AttemptAskForPermission(string message)
        {
            var settingsDetector = DependencyService.Get<ISettingsDetector>();

            var notificationPermission = await settingsDetector.AreLocalNotificationsEnabled();
            if (notificationPermission == NotificationPermission.NotDetermined)
            {
                // Confirming triggers the platform permission prompt; "maybe later" leaves the
                // state NotDetermined, so the dialog can show again on the next call.
                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                    message,
                    Localization.Lang.Permission_notfications_title,
                    Localization.Lang.Permission_notfications_enable,
                    Localization.Lang.Permission_notfications_maybe_later))
                    await settingsDetector.AskLocalNotificationPermission();
                return true;
            }
            else if (notificationPermission == NotificationPermission.Denied)
            {
                // Adds a blank line and the settings hint, because the user is sent to the system
                // settings here rather than to a prompt.
                message += Environment.NewLine + Environment.NewLine + Localization.Lang.Permission_notfications_settings;

                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                    message,
                    Localization.Lang.Permission_notfications_title,
                    Localization.Lang.Permission_notfications_goto_settings,
                    Localization.Lang.Permission_notfications_maybe_later))
                    AppInfo.ShowSettingsUI();
                return true;
            }

            return false;
        }
    }
}
