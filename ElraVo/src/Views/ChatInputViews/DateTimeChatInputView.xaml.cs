/*
 * Chat input for picking a future date and time, with separate date and time pickers on Android
 * and one date picker on iOS. When a message is set, the view reads the schedule limits from the
 * message's activity state and sets the reported height. Android pickers are filled at once, and
 * iOS pickers only in OnAppeared. Confirming converts the choice to UTC and passes it on through
 * NotifyOptionSelected, or shows an alert and re-enables input if the time is not later than now.
 */
using ElraVo.Localization;
using ElraVo.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views.ChatInputViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimeChatInputView : BaseChatInputView
    {
        private ScheduleActivityState scheduleActivityState;

        bool enabled;
        /// <summary>
        /// Each picker is null-checked before use, but ConfirmButton is not, so it must exist.
        /// </summary>
        public override bool IsInputEnabled
        {
            get => enabled;
            set
            {
                enabled = value;
                if (iOSDatePicker != null)
                {
                    iOSDatePicker.IsEnabled = value;
                }
                if (AndroidDatePicker != null)
                {
                    AndroidDatePicker.IsEnabled = value;
                }
                if (AndroidTimePicker != null)
                {
                    AndroidTimePicker.IsEnabled = value;
                }
                ConfirmButton.IsEnabled = value;
            }
        }
        public DateTimeChatInputView()
        {
            InitializeComponent();
            if (AndroidDatePicker != null)
            {
                // Blocks past days until a message's activity state replaces the limits.
                AndroidDatePicker.MinimumDate = System.DateTime.Now;
            }
        }

        protected override void OnMessageSet()
        {
            // The explicit cast fails for any activity state that is not a ScheduleActivityState.
            // A null message or null state leaves the field null, which selects the tomorrow
            // defaults.
            scheduleActivityState = (ScheduleActivityState)Message?.ActivityState;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    NeededHeight = 50;
                    SetDatesAndTimesOnAndroid(scheduleActivityState);
                    break;

                case Device.iOS:
                    // iOS versions below 14 get a height of 180, and later versions 50.
                    NeededHeight = DeviceInfo.Version.Major < 14 ? 180 : 50;
                    break;
            }
        }

        public override void OnAppeared()
        {
            base.OnAppeared();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS pickers are filled here rather than in OnMessageSet, after the base call has
                // already set IsInputEnabled.
                SetDatesAndTimesOniOS(scheduleActivityState);
                iOSDatePicker.Focus();
            }
        }

        private void SetDatesAndTimesOnAndroid(ScheduleActivityState activityState)
        {
            if (activityState == null)
            {
                // default behaviour - tomorrow
                var nowTomorrowLocal = DateTimeOffset.Now + TimeSpan.FromDays(1);
                // Both pickers get the same moment one day ahead, split into a local date and a
                // local time of day.
                AndroidDatePicker.Date = nowTomorrowLocal.LocalDateTime.Date;
                AndroidTimePicker.Time = nowTomorrowLocal.LocalDateTime.TimeOfDay;
                return;
            }
            AndroidDatePicker.MinimumDate = activityState.MinDatetime.LocalDateTime;
            AndroidDatePicker.MaximumDate = activityState.MaxDatetime.LocalDateTime;
            AndroidDatePicker.Date = activityState.RecommendedDatetime.LocalDateTime;

            if (AndroidTimePicker != null)
            {
                AndroidTimePicker.Time = activityState.RecommendedDatetime.LocalDateTime.TimeOfDay;
            }
        }

        private void SetDatesAndTimesOniOS(ScheduleActivityState activityState)
        {
            if (activityState == null)
            {
                // no min or max value | event at least a day after now
                var nowTomorrowLocal = DateTimeOffset.Now + TimeSpan.FromDays(1);
                iOSDatePicker.Date = nowTomorrowLocal;
                return;
            }
            iOSDatePicker.MinimumDate = activityState.MinDatetime;
            iOSDatePicker.MaximumDate = activityState.MaxDatetime;
            iOSDatePicker.Date = activityState.RecommendedDatetime;
        }

        private void DatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
        {
            // Moves focus to the time picker once a date is chosen; the null-conditional skips
            // this where no time picker exists.
            AndroidTimePicker?.Focus();
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // Kept as the value when the platform is neither Android nor iOS.
            var scheduledTimeUtc = DateTime.Now;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    var date = AndroidDatePicker.Date;
                    var time = AndroidTimePicker.Time;

                    // Seconds are dropped: a picked time of 14:37:52 becomes 14:37:00 on the
                    // chosen day before it is converted to UTC.
                    var scheduledTime = new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, 0);
                    scheduledTimeUtc = scheduledTime.ToUniversalTime();
                    break;

                case Device.iOS:
                    scheduledTime = iOSDatePicker.SelectedDate;
                    scheduledTimeUtc = scheduledTime.ToUniversalTime();
                    break;
            }
            var scheduledTimeResponse = new DatetimeResponseValueModel
            {
                Datetime = DateTime.SpecifyKind(scheduledTimeUtc, DateTimeKind.Utc)
            };

            // Input is switched off before the check and switched back on only on the rejection
            // path, so a further tap after a valid choice does nothing.
            IsInputEnabled = false;
            if (scheduledTimeResponse.Datetime > DateTime.Now)
            {
                NotifyOptionSelected(null, scheduledTimeResponse);
            }
            else
            {
                Application.Current.MainPage.DisplayAlert(Lang.DateTimeChatInputView_ConfirmButton_Clicked_Try_again,
                    Lang.DateTimeChatInputView_ConfirmButton_Clicked_Set_up_time_in_the_future,
                    Lang.DateTimeChatInputView_ConfirmButton_Clicked_OK);

                if (AndroidTimePicker != null)
                    AndroidTimePicker.Time = DateTime.Now.ToLocalTime().TimeOfDay;

                IsInputEnabled = true;
            }
        }
    }
}
