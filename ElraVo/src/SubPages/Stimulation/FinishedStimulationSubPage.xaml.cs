/*
 * Completion screen that decides whether, and when, the user may schedule their next stimulation.
 * The constructor subscribes to the next-stimulation cacher's events, then starts a load; the
 * handlers later fill the page and OnRemoved detaches them. When loaded data arrives and the
 * earliest next stimulation falls on today's day number, scheduling stays hidden. Otherwise a
 * platform-specific date/time picker appears, bounded by limits computed from the response. On
 * close, the checkbox choice becomes the saved default, and a checked, visible schedule is stored
 * in UTC before the page is dismissed.
 */
using System;
using ElraVo.Api;
using ElraVo.Api.V2;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.Utils;
using ElraVo.Localization;
using ElraVo.Views;

namespace ElraVo.SubPages.Stimulation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishedStimulationSubPage : BaseSubPage
    {
        /// <summary>
        /// Bounds and initial selection for the pickers; each property starts at the default
        /// DateTimeOffset until GetScheduleLimits sets all three.
        /// </summary>
        class DateTimeLimits
        {
            public DateTimeOffset MinDatetime { get; set; } = new DateTimeOffset();
            public DateTimeOffset MaxDatetime { get; set; } = new DateTimeOffset();
            public DateTimeOffset RecommendedDatetime { get; set; } = new DateTimeOffset();
        }

        /// <summary>
        /// Added to the current time when the server's earliest time is already past, so the
        /// minimum lies one minute ahead.
        /// </summary>
        TimeSpan MinimumTimeSpan => new TimeSpan(0, 1, 0);

        public FinishedStimulationSubPage()
        {
            InitializeComponent();

            // Dont show back title
            Title = "";

            // Subscribed before the load starts so its result reaches this page; OnRemoved must
            // detach these same handlers, or the cacher's events keep referencing this page.
            App.AppManager.UserManager.NextStimulationCacher.ResponseLoaded += OnResponseLoaded;
            App.AppManager.UserManager.NextStimulationCacher.ResponseError += OnResponseError;
            UpdateNextStimulationUi();

            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = false;
            AllowNativeBackButton = false;
            ShowToolbarStimulationButton = false;
            CloseButton.NormalBackgroundColor = (Color)Application.Current.Resources["FlowBlueLightColor"];

            if (App.AppManager.Headset.IsBatteryLow())
            {
                BatteryLowInfo.IsVisible = true;
                App.AppManager.TrackingManager.TrackBatteryLowInfoShown();
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            App.AppManager.UserManager.NextStimulationCacher.ResponseLoaded -= OnResponseLoaded;
            App.AppManager.UserManager.NextStimulationCacher.ResponseError -= OnResponseError;

        }

        /// <summary>
        /// The result arrives through ResponseLoaded or ResponseError, not through the awaited
        /// call, so the spinner and hidden scheduling UI stay until one of those handlers runs.
        /// </summary>
        async void UpdateNextStimulationUi()
        {
            ActivityIndicator.IsVisible = true;
            ShowSchedulingUi(false);

            await App.AppManager.UserManager.NextStimulationCacher.LoadResponse();
        }

        void ShowSchedulingUi(bool isVisible)
        {
            switch(Device.RuntimePlatform)
            {
                case Device.iOS:
                    iOSDatePicker.IsVisible = isVisible;
                    // Row height depends on the iOS major version: 100 below 14, otherwise 40.
                    DateTimePickerRow.Height = Xamarin.Essentials.DeviceInfo.Version.Major < 14 ? 100 : 40;
                    break;
                case Device.Android:
                    AndroidDatePicker.IsVisible = isVisible;
                    AndroidTimePicker.IsVisible = isVisible;
                    DateTimePickerRow.Height = 50;
                    break;
            }
            NextStimulationLabel.IsVisible = isVisible;
            ScheduleNextStimulationLabel.IsVisible = isVisible;
            ScheduleNextStimulationCheckbox.IsVisible = isVisible;
        }

        void EnableDateTimePickerUi(bool isEnabled)
        {
            switch(Device.RuntimePlatform)
            {
                case Device.iOS:
                    iOSDatePicker.IsEnabled = isEnabled;
                    break;
                case Device.Android:
                    AndroidDatePicker.IsEnabled = isEnabled;
                    AndroidTimePicker.IsEnabled = isEnabled;
                    break;
            }
        }

        /// <summary>
        /// The label's visibility serves as the "scheduling shown" flag, because ShowSchedulingUi
        /// toggles it together with the pickers.
        /// </summary>
        bool IsSchedulingUiEnabled()
        {
            return NextStimulationLabel.IsVisible && ScheduleNextStimulationCheckbox.IsChecked;
        }


        /// <summary>
        /// A null isUpdated is handled like true; only an explicit false is ignored, leaving the
        /// spinner as it was.
        /// </summary>
        void OnResponseLoaded(NextStimulationResponseModel nextStimulationResponse, bool? isUpdated)
        {
            // Dont handle data if they aren't updated
            if (isUpdated == false) return;

            ActivityIndicator.IsVisible = false;

            // NEXT TIME user can already stimulate
            if (nextStimulationResponse.LocalEarliestStimulation.DayOfYear == DateTime.Now.DayOfYear)
            {
                App.AppManager.TrackingManager.TrackDebugEvent("can-stimulate-again-today", new Segment.Model.Properties {
                    { "EarliestStimulation", nextStimulationResponse.LocalEarliestStimulation }
                });
                ShowSchedulingUi(false);
                return;
            }


            // user CANNOT stimulate again
            ScheduleNextStimulationCheckbox.IsChecked = App.AppManager.UserManager.CurrentUserSettings.StimulationReminderDefault;
            // Called explicitly because assigning an unchanged IsChecked value would not raise
            // CheckedChanged, leaving the pickers' enabled state out of sync.
            EnableDateTimePickerUi(ScheduleNextStimulationCheckbox.IsChecked);

            ShowSchedulingUi(true);
            SetNextStimulationLabel(nextStimulationResponse);
            SetDateAndTimeLimit(nextStimulationResponse);

        }

        /// <summary>
        /// The scheduling UI stays hidden after an error, so closing saves neither the default nor
        /// a schedule.
        /// </summary>
        void OnResponseError(ApiClientException exception)
        {
            ActivityIndicator.IsVisible = false;
            App.AppManager.TrackingManager.TrackError(exception, true);
        }

        /// <summary>
        /// Falls back to the current time when the earliest time is not in the future, and reports
        /// that case to App Center Crashes instead of throwing.
        /// </summary>
        void SetNextStimulationLabel(NextStimulationResponseModel nextStimulationResponse)
        {
            DateTimeOffset time;
            if (nextStimulationResponse.LocalEarliestStimulation > DateTime.Now)
                time = nextStimulationResponse.LocalEarliestStimulation;
            else
            {
                time = DateTimeOffset.Now;
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("LocalEarliestStimulation is in the past: $" + nextStimulationResponse.LocalEarliestStimulation));
            }
            string day = time.GetNameOfTheDay();

            NextStimulationLabel.Text = String.Format(Lang.FinishedStimulationSubPage_NextStimulation, day);
        }

        void SetDateAndTimeLimit(NextStimulationResponseModel nextStimulationResponse)
        {
            DateTimeLimits limits = GetScheduleLimits(nextStimulationResponse);

            switch(Device.RuntimePlatform)
            {
                case Device.iOS:
                    SetDatesAndTimeLimitsOniOS(limits);
                    break;
                case Device.Android:
                    SetDatesAndTimeLimitsOnAndroid(limits);
                    break;
            }
        }

        /// <summary>
        /// Recommended starts 30 minutes before now and moves forward in whole days until it is at
        /// or after both now and the server's earliest time. Example: now 14:00, earliest tomorrow
        /// 09:00 gives tomorrow 13:30; earliest tomorrow 15:00 gives the day after at 13:30. The
        /// loop always ends because each pass adds a day.
        /// </summary>
        DateTimeLimits GetScheduleLimits(NextStimulationResponseModel nextStimulationResponse)
        {
            TimeSpan minimumAfterExpirationTime = new TimeSpan(0, 30, 0);
            TimeSpan minimumTimeIncrements = new TimeSpan(1, 0, 0, 0);
            TimeSpan gracePeriod = new TimeSpan(5, 0, 0, 0);

            var limits = new DateTimeLimits();
            limits.MinDatetime = nextStimulationResponse.LocalEarliestStimulation;
            if(limits.MinDatetime < DateTimeOffset.Now)
                limits.MinDatetime = DateTimeOffset.Now + MinimumTimeSpan;
            
            // The maximum counts five days from the server's earliest time, even when the minimum
            // was moved up to now.
            limits.MaxDatetime = nextStimulationResponse.LocalEarliestStimulation + gracePeriod;
            limits.RecommendedDatetime = DateTimeOffset.Now - minimumAfterExpirationTime;

            while (limits.RecommendedDatetime < DateTimeOffset.Now ||
                   limits.RecommendedDatetime < nextStimulationResponse.LocalEarliestStimulation)
            {
                limits.RecommendedDatetime += minimumTimeIncrements;
            }

            return limits;
        }

        /// <summary>
        /// Android pickers take local DateTime values, and the time picker receives only the time
        /// of day.
        /// </summary>
        void SetDatesAndTimeLimitsOnAndroid(DateTimeLimits limits)
        {
            AndroidDatePicker.MinimumDate = limits.MinDatetime.LocalDateTime;
            AndroidDatePicker.MaximumDate = limits.MaxDatetime.LocalDateTime;
            AndroidDatePicker.Date = limits.RecommendedDatetime.LocalDateTime;
            AndroidTimePicker.Time = limits.RecommendedDatetime.LocalDateTime.TimeOfDay;
        }

        /// <summary>
        /// The iOS picker gets offset-based bounds and also both Date and the local SelectedDate
        /// that GetSelectedDateTimeUtc later reads.
        /// </summary>
        void SetDatesAndTimeLimitsOniOS(DateTimeLimits limits)
        {
            iOSDatePicker.MinimumDate = limits.MinDatetime;
            iOSDatePicker.MaximumDate = limits.MaxDatetime;
            iOSDatePicker.Date = limits.RecommendedDatetime;
            iOSDatePicker.SelectedDate = limits.RecommendedDatetime.LocalDateTime;
        }

        async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // The checkbox state is saved on every close where scheduling is shown. It
            // then becomes the default next time.
            if (NextStimulationLabel.IsVisible)
            {
                App.AppManager.UserManager.CurrentUserSettings.StimulationReminderDefault = ScheduleNextStimulationCheckbox.IsChecked;
                App.AppManager.UserManager.SaveUserSettings();
            }

            // Runs after settings are saved, so the default survives even if scheduling is
            // skipped.
            if (IsSchedulingUiEnabled())
            {
                await App.AppManager.ScheduleManager.SaveNextStimulationScheduleItem(GetSelectedDateTimeUtc(),
                                                                                     ScheduleNextStimulationCheckbox.IsChecked);
            }

            await Dismiss(SubPageTransition.SlideHorizontal);
        }

        /// <summary>
        /// Tapping the label toggles the checkbox, which in turn raises CheckedChanged and updates
        /// the pickers.
        /// </summary>
        void ScheduleNextStimulationLabel_Clicked(object sender, EventArgs e)
        {
            ScheduleNextStimulationCheckbox.IsChecked = !ScheduleNextStimulationCheckbox.IsChecked;
        }

        void ScheduleNextStimulationCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            EnableDateTimePickerUi(ScheduleNextStimulationCheckbox.IsChecked);
        }

        /// <summary>
        /// On other platforms the current local time is returned unchanged.
        /// </summary>
        DateTimeOffset GetSelectedDateTimeUtc()
        {
            DateTime localTime = DateTime.Now;
    
            switch(Device.RuntimePlatform)
            {
                case Device.Android:
                    var date = AndroidDatePicker.Date;
                    var time = AndroidTimePicker.Time;
                    // Seconds are dropped; the date and time are treated as local and converted,
                    // so 09:30 picked at UTC+2 becomes 07:30 UTC.
                    localTime = new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, 0)
                                                .ToUniversalTime();
                    break;
                case Device.iOS:
                    localTime = iOSDatePicker.SelectedDate.ToUniversalTime();
                    break;
            }

            // The UTC DateTime converts implicitly to a DateTimeOffset with a zero offset.
            return localTime;
        }
    }
}
