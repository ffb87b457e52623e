/*
 * Builds a two-tab page in code, a schedule tab and a guide tab with FAQ items, and fills it on
 * each appearance from the data returned by App.ScheduleStore. For a custom schedule it shows the
 * custom part of the guide and writes the start date and durations into its labels. It then sorts
 * the store's custom schedule list and maps its first entries onto three custom schedule views,
 * whose change command starts a recalculation. For other schedules it groups the stimulation
 * entries and turns each group into a StimulationScheduleModel row with start, end and duration
 * text for the collection view. When neither path has data, ResetScheduleCollectionView hides the
 * schedule parts and highlights the guide tab; every method depends on the views
 * InitializeComponent stores in fields.
 */
using ElraVo.Models;
using ElraVo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xam.Plugin.TabView;
using Xamarin.Forms;

namespace ElraVo.SubPages
{
    public partial class StimulationScheduleSubPage : BaseSubPage
    {
        /// <summary>
        /// Hosts both tabs; the schedule tab is added first (index 0) and the guide tab second
        /// (index 1), and ResetScheduleButton_Clicked relies on that order.
        /// </summary>
        private TabViewControl TabView;
        /// <summary>
        /// Its header colour is set to gray by ResetScheduleCollectionView when there is no
        /// schedule to show.
        /// </summary>
        private TabItem ScheduleTabItem;
        /// <summary>
        /// Bound to a list of StimulationScheduleModel rows in OnAppearing for non-custom
        /// schedules, and hidden with its items cleared by ResetScheduleCollectionView.
        /// </summary>
        private CollectionView ScheduleCollectionView;
        /// <summary>
        /// A white box plus a running activity indicator, stacked over the collection view in the
        /// same grid cell so that it covers the list when visible; it starts hidden.
        /// </summary>
        private Grid SpinnerPane;
        /// <summary>
        /// Its header text and colour are reassigned by ResetScheduleCollectionView.
        /// </summary>
        private TabItem GuideTabItem;
        private ScrollView GuideScrollView;
        /// <summary>
        /// General guide text; ResetScheduleCollectionView makes it visible.
        /// </summary>
        private StackLayout StimulationGuide_Information;
        /// <summary>
        /// Starts hidden and is shown only when the stored schedule is a custom schedule; it holds
        /// a heading and the three labels below.
        /// </summary>
        private StackLayout StimulationGuide_Information_CustomSchedule;
        /// <summary>
        /// Set in OnAppearing to the local start date as yyyy-MM-dd, or to the not-set text when no
        /// custom start exists.
        /// </summary>
        private Label StimulationGuide_CustomSchedule_StartDateLabel;
        /// <summary>
        /// Set to the converted activation duration, or to the not-set text; when a start exists
        /// but the duration is null, the label keeps its earlier text.
        /// </summary>
        private Label StimulationGuide_CustomSchedule_ActivationLabel;
        /// <summary>
        /// Follows the same rules as the activation label, using the strengthening duration.
        /// </summary>
        private Label StimulationGuide_CustomSchedule_StrengtheningLabel;
        /// <summary>
        /// Heading, two text labels and the reset button; hidden by ResetScheduleCollectionView.
        /// </summary>
        private StackLayout StimulationGuide_ResetSchedule;
        private Label StimulationGuide_ResetSchedule_Label_01;
        private Label StimulationGuide_ResetSchedule_Label_02;
        /// <summary>
        /// Its Clicked handler switches the tab view to the guide tab.
        /// </summary>
        private LargeButton ResetScheduleButton;
        /// <summary>
        /// Kept in a field, as are FaqItem_09 and FaqItem_10, while the other FAQ entries are added
        /// to the guide layout without a reference; all of them sit in the guide's FAQ list.
        /// </summary>
        private CollapsibleItem FaqItem_12;
        private CollapsibleItem FaqItem_09;
        private CollapsibleItem FaqItem_10;

        /// <summary>
        /// Builds the whole view tree in code; every field above stays null until
        /// InitializeComponent has run, and OnAppearing and the handlers write to those fields.
        /// </summary>
        public StimulationScheduleSubPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the layout of the sub page: a schedule tab and a guide tab.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.White;

            TabView = new TabViewControl
            {
                HeaderSelectionUnderlineColor = Color.White,
                HeaderBackgroundColor = Color.White,
                Padding = new Thickness(0, 20, 0, 0)
            };
            TabView.PositionChanged += TabView_OnPositionChanged;

            // Schedule tab
            ScheduleCollectionView = new CollectionView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = SelectionMode.None,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 0 },
                Header = new Frame { Padding = new Thickness(12), HasShadow = false }
            };

            SpinnerPane = new Grid { IsVisible = false };
            SpinnerPane.Children.Add(new BoxView { BackgroundColor = Color.White });
            SpinnerPane.Children.Add(new ActivityIndicator
            {
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            });

            var scheduleGrid = new Grid();
            scheduleGrid.Children.Add(ScheduleCollectionView);
            scheduleGrid.Children.Add(SpinnerPane);

            ScheduleTabItem = new TabItem
            {
                HeaderText = AppResources.StimulationSchedule_ScheduleTitle,
                HeaderTabTextFontSize = 16,
                HeaderTabTextFontFamily = (string)Application.Current.Resources["TitleFont"],
                HeaderTextColor = (Color)Application.Current.Resources["FlowDefaultDarkTextColor"],
                Content = scheduleGrid
            };

            // Guide tab
            StimulationGuide_Information = new StackLayout();
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Heading_01, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 10, 0, 0) });
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Text_01, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Heading_02, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 15, 0, 0) });
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Text_02_01, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Text_02_02, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Text_02_03, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Heading_03, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 15, 0, 0) });
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Text_03_01, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = AppResources.StimulationGuide_Text_03_02, Style = GetStyle("TextLabelBlack") });

            StimulationGuide_CustomSchedule_StartDateLabel = new Label { Style = GetStyle("TextLabelBlack") };
            StimulationGuide_CustomSchedule_ActivationLabel = new Label { Style = GetStyle("TextLabelBlack") };
            StimulationGuide_CustomSchedule_StrengtheningLabel = new Label { Style = GetStyle("TextLabelBlack") };

            StimulationGuide_Information_CustomSchedule = new StackLayout { IsVisible = false };
            StimulationGuide_Information_CustomSchedule.Children.Add(new Label { Text = AppResources.StimulationGuide_CustomSchedule_Heading_01, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 10, 0, 0) });
            StimulationGuide_Information_CustomSchedule.Children.Add(StimulationGuide_CustomSchedule_StartDateLabel);
            StimulationGuide_Information_CustomSchedule.Children.Add(StimulationGuide_CustomSchedule_ActivationLabel);
            StimulationGuide_Information_CustomSchedule.Children.Add(StimulationGuide_CustomSchedule_StrengtheningLabel);

            StimulationGuide_ResetSchedule_Label_01 = new Label { Text = AppResources.StimulationGuide_ResetSchedule_Text_01, Style = GetStyle("TextLabelBlack") };
            StimulationGuide_ResetSchedule_Label_02 = new Label { Text = AppResources.StimulationGuide_ResetSchedule_Text_02, Style = GetStyle("TextLabelBlack") };

            ResetScheduleButton = new LargeButton
            {
                Text = AppResources.StimulationGuide_ResetSchedule_Button,
                Margin = new Thickness(0, 15, 0, 0),
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center
            };
            ResetScheduleButton.Clicked += ResetScheduleButton_Clicked;

            StimulationGuide_ResetSchedule = new StackLayout();
            StimulationGuide_ResetSchedule.Children.Add(new Label { Text = AppResources.StimulationGuide_ResetSchedule_Heading, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 15, 0, 0) });
            StimulationGuide_ResetSchedule.Children.Add(StimulationGuide_ResetSchedule_Label_01);
            StimulationGuide_ResetSchedule.Children.Add(StimulationGuide_ResetSchedule_Label_02);
            StimulationGuide_ResetSchedule.Children.Add(ResetScheduleButton);

            FaqItem_12 = new CollapsibleItem
            {
                Heading = AppResources.StimulationGuide_Faq_Heading_12,
                Body1 = AppResources.StimulationGuide_Faq_Heading_Body_12_01,
                Body2 = AppResources.StimulationGuide_Faq_Heading_Body_12_02
            };
            FaqItem_09 = new CollapsibleItem
            {
                Heading = AppResources.StimulationGuide_Faq_Heading_09,
                Body1 = AppResources.StimulationGuide_Faq_Heading_Body_09
            };
            FaqItem_10 = new CollapsibleItem
            {
                Heading = AppResources.StimulationGuide_Faq_Heading_10,
                Body1 = AppResources.StimulationGuide_Faq_Heading_Body_10
            };

            var guideLayout = new StackLayout { Padding = new Thickness(15, 0, 15, 25), Spacing = 10 };
            guideLayout.Children.Add(StimulationGuide_Information);
            guideLayout.Children.Add(StimulationGuide_Information_CustomSchedule);
            guideLayout.Children.Add(StimulationGuide_ResetSchedule);
            guideLayout.Children.Add(new Label { Text = AppResources.StimulationGuide_Heading_Faq, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 15, 0, 0) });
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_01, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_01 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_11, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_11 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_02, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_02 });
            guideLayout.Children.Add(FaqItem_12);
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_03, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_03_01, Body2 = AppResources.StimulationGuide_Faq_Heading_Body_03_02 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_04, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_04 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_05, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_05_01, Body2 = AppResources.StimulationGuide_Faq_Heading_Body_05_02 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_06, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_06 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_07, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_07 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = AppResources.StimulationGuide_Faq_Heading_08, Body1 = AppResources.StimulationGuide_Faq_Heading_Body_08 });
            guideLayout.Children.Add(FaqItem_09);
            guideLayout.Children.Add(FaqItem_10);

            GuideScrollView = new ScrollView { Content = guideLayout };

            GuideTabItem = new TabItem
            {
                HeaderText = AppResources.StimulationSchedule_GuideTitle,
                HeaderTabTextFontSize = 16,
                HeaderTabTextFontFamily = (string)Application.Current.Resources["TitleFont"],
                HeaderTextColor = Color.Gray,
                Content = GuideScrollView
            };

            TabView.ItemSource.Add(ScheduleTabItem);
            TabView.ItemSource.Add(GuideTabItem);

            Content = TabView;
        }

        /// <summary>
        /// Looks up a style from the application resources.
        /// </summary>
        /// <param name="key">Resource key of the style</param>
        /// <returns>The style</returns>
        private static Style GetStyle(string key)
        {
            // Reads the key from the application-wide resource dictionary and casts it; a missing
            // key or a value that is not a Style makes this throw, so each key used in
            // InitializeComponent must exist in the app resources.
            return (Style)Application.Current.Resources[key];
        }

        /// <summary>
        /// Sorts the custom schedule list
        /// </summary>
        /// <returns>sorted list</returns>
        private Task<List<CustomScheduleModel>> SortCustomScheduleList(List<CustomScheduleModel> list)
        {
            // Entries without a pause start come first, ordered by sequence; entries with a pause
            // start are then appended in input order, unsorted. Example: [A seq 2, P paused seq 1,
            // B seq 1] yields [B, A, P].
            IEnumerable<CustomScheduleModel> scheduleList = list.Where(x => x.pauseStartDateUTC == null).OrderBy(x => x.sequence);
            var pausedScheduleList = list.Where(x => x.pauseStartDateUTC != null);

            if (pausedScheduleList != null)
            {
                foreach (var pausedSchedule in pausedScheduleList)
                {
                    // Append returns a new lazy sequence each time, so nothing is built until the
                    // loop below enumerates it.
                    scheduleList = scheduleList.Append(pausedSchedule);
                }
            }

            // Materialising into a list gives UpdateCustomSchedules a fixed Count to switch on and
            // indexed access through ElementAt.
            List<CustomScheduleModel> sortedList = new List<CustomScheduleModel>();

            foreach (var schedule in scheduleList)
            {
                sortedList.Add(schedule);
            }

            // The work is synchronous; the result is wrapped in an already completed task.
            return Task.FromResult(sortedList);
        }

        /// <summary>
        /// Event handler for when the position of the TabView changes.
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event-specific arguments</param>
        async private void TabView_OnPositionChanged(object sender, Xam.Plugin.TabView.PositionChangedEventArgs e)
        {
            // Determine which tab its on
            await TabView.SetSelectedTabAsync(e.NewPosition);
        }

        /// <summary>
        /// When page appears reconfigure the schedule to display
        /// </summary>
        protected override async void OnAppearing()
        {
            // Only update the schedule list, we do not recalculate the schedule
            var currentScheduleUTC = await App.ScheduleStore.GetScheduleData();

            // When the store returns no schedule data, nothing on the page changes, and the reset
            // path does not run either.
            if (currentScheduleUTC != null)
            {
                // Custom schedules return early below, so the collection view's rows are not
                // rebuilt on this path.
                if (currentScheduleUTC.scheduleType == ScheduleType.CustomSchedule)
                {
                    StimulationGuide_Information_CustomSchedule.IsVisible = true;

                    // The labels are filled only when a custom start exists; with a start but a
                    // null duration, that duration label keeps its previous text.
                    if (currentScheduleUTC.customScheduleStartUTC != null)
                    {
                        var startUTC = currentScheduleUTC.customScheduleStartUTC;
                        
                        if (startUTC != null)
                        {
                            // DateTime.Parse uses the current culture; a string without a zone
                            // gets Kind Unspecified, which ToLocalTime treats as UTC, while a
                            // string ending in Z is already local after Parse and ToLocalTime
                            // leaves it unchanged. Only the date part is shown.
                            StimulationGuide_CustomSchedule_StartDateLabel.Text = DateTime.Parse(startUTC).ToLocalTime().ToString("yyyy-MM-dd");
                        }

                        var activationDuration = currentScheduleUTC.customActivationDuration;
                        
                        if (activationDuration != null)
                        {
                            StimulationGuide_CustomSchedule_ActivationLabel.Text = ConvertTimeSpanToString((TimeSpan)activationDuration);
                        }

                        var strengtheningDuration = currentScheduleUTC.customStrengtheningDuration;
                        
                        if (strengtheningDuration != null)
                        {
                            StimulationGuide_CustomSchedule_StrengtheningLabel.Text = ConvertTimeSpanToString((TimeSpan)strengtheningDuration);
                        }
                    }
                    else
                    {
                        // Without a custom start all three labels show the not-set text, even when
                        // durations are stored.
                        StimulationGuide_CustomSchedule_StartDateLabel.Text = AppResources.CustomSchedule_Duration_NotSet;
                        StimulationGuide_CustomSchedule_ActivationLabel.Text = AppResources.CustomSchedule_Duration_NotSet;
                        StimulationGuide_CustomSchedule_StrengtheningLabel.Text = AppResources.CustomSchedule_Duration_NotSet;
                    }

                    // EnableScheduleTabs runs before the custom views are filled; the return keeps
                    // the non-custom list code from running for a custom schedule.
                    EnableScheduleTabs();
                    UpdateCustomSchedules();
                    return;

                }

                // The visibility flag persists between appearances, so the custom part is hidden
                // again for a non-custom schedule.
                StimulationGuide_Information_CustomSchedule.IsVisible = false;

                // The list is built only when there is at least one stimulation entry and a
                // schedule start; otherwise the code falls through to ResetScheduleCollectionView.
                if (currentScheduleUTC != null && currentScheduleUTC.stimulationScheduleList.Count() > 0 && currentScheduleUTC.scheduleStartUTC != null)
                {
                    var schedule = currentScheduleUTC.stimulationScheduleList;
                    // The schedule text supplies the sequence, day and hour words and the
                    // scheduleModel used to convert group durations.
                    var scheduleText = await App.ScheduleStore.GetScheduleText();
                    // Entries sharing sequence, pause start and pause end collapse into one row,
                    // represented by the group's first entry; anonymous-type keys compare by
                    // value. Three entries of sequence 1 without pause dates and one of sequence 2
                    // give two rows. OrderBy is stable, so groups with equal sequence keep their
                    // first-seen order.
                    var scheduleGrouped = schedule.GroupBy(s => new { s.sequence, s.pauseStartDateUTC, s.pauseEndDateUTC }).Select(o => o.First()).OrderBy(o => o.sequence).ToList();
                    // Parsed once and never advanced by a group's duration, so each group's end is
                    // computed from this start until GetStartDate replaces it for a Stop group;
                    // later groups then keep that new value.
                    var startDateUTC = DateTime.Parse(currentScheduleUTC.scheduleStartUTC);
                    var hoursInDay = scheduleText.hoursInDay;

                    List<StimulationScheduleModel> stimulationSchedules = new List<StimulationScheduleModel>();

                    foreach (var scheduleGroup in scheduleGrouped)
                    {
                        // For a Stop group the start becomes its pause start; any other group gets
                        // the current value back unchanged.
                        startDateUTC = await GetStartDate(scheduleGroup, startDateUTC);
                        var startDate = startDateUTC.ToLocalTime();

                        // A pause end changes only the displayed start; the end and duration below
                        // still use startDateUTC.
                        if (scheduleGroup.pauseEndDateUTC != null)
                            startDate = DateTime.Parse(scheduleGroup.pauseEndDateUTC).ToLocalTime();

                        // For a Pause group with a pause end, the end is that pause end; otherwise
                        // it is the start plus the converted duration.
                        var endDateTime = await GetEndDateTime(scheduleGroup, startDateUTC, hoursInDay, scheduleText);

                        // SequenceText is the paused text for Pause groups and otherwise the
                        // sequence word, a space and the number. EndText shows the infinity sign
                        // when the returned year is 0 or 1, which AssignEndDateTime uses to mark a
                        // missing end. EndDateTime rebuilds the full local end from its date and
                        // time-of-day parts.
                        stimulationSchedules.Add(new StimulationScheduleModel { Sequence = scheduleGroup.sequence,
                                                                                Name = scheduleGroup.name,
                                                                                SequenceText = scheduleGroup.name == ScheduleName.Pause  ? AppResources.Text_StimulationSchedule_Paused : ( scheduleText.sequenceText + " " + scheduleGroup.sequence),
                                                                                StartText = startDate.ToString("yyyy-MM-dd") + " " + startDate.ToString("HH:mm:ss"),
                                                                                EndText = endDateTime.year > 1 ? endDateTime.date.Date.ToString("yyyy-MM-dd") + " " + endDateTime.time.ToString("HH:mm:ss") : "\u221E",
                                                                                DurationText = GetDurationText(scheduleGroup.name ,startDateUTC, scheduleGroup.days, scheduleGroup.hours, scheduleGroup.minutes, scheduleGroup.seconds, scheduleText),
                                                                                StartDate = startDate,
                                                                                EndDate = endDateTime.date,
                                                                                EndTime = endDateTime.time,
                                                                                EndDateTime = endDateTime.date + endDateTime.time });
                    }

                    // Assigning a new list replaces all rows shown by the collection view.
                    ScheduleCollectionView.ItemsSource = stimulationSchedules;
                    EnableScheduleTabs();
                    return;
                }

                // Reached when the schedule is not custom and has no entries or no start.
                ResetScheduleCollectionView();
            }
        }

        /// <summary>
        /// Determines the correct start date.
        /// </summary>
        /// <param name="scheduleGroup">Current schedule group</param>
        /// <param name="startDate">Default start date as provided</param>
        /// <returns>Start date and time taking into account PAUSE</returns>
        private Task<DateTime> GetStartDate(ScheduleDataGroupModel scheduleGroup, DateTime startDate)
        {
            // Only Stop groups restart from their pause start; a Stop group without a pause start
            // makes DateTime.Parse throw on null.
            if (scheduleGroup.name == ScheduleName.Stop)
                startDate = DateTime.Parse(scheduleGroup.pauseStartDateUTC);

            // Synchronous; returned as a completed task.
            return Task.FromResult(startDate);
        }

        /// <summary>
        /// Determines the correct end date and times and takes into account a PAUSE
        /// </summary>
        /// <param name="scheduleGroup">Current schedule group</param>
        /// <param name="startDateUTC">Default start date as provided</param>
        /// <param name="hoursInDay">Current hours in one day</param>
        /// <param name="scheduleText">Current schedule text to use</param>
        async private Task <(DateTime date, TimeSpan time, int year)> GetEndDateTime(ScheduleDataGroupModel scheduleGroup, DateTime startDateUTC, int hoursInDay, ScheduleTextModel scheduleText)
        {
            string? endDateTimeUTC = null;

            // A Pause group without a pause end falls through and gets an end computed from its
            // duration, like any other group.
            if (scheduleGroup.name == ScheduleName.Pause)
            {
                if (scheduleGroup.pauseEndDateUTC != null)
                {
                    endDateTimeUTC = scheduleGroup.pauseEndDateUTC;
                    return await AssignEndDateTime(endDateTimeUTC);
                }
            }

            // The TimeSpan constructor normalises the parts, so 0 days and 30 hours become Days 1
            // and Hours 6 before they are handed to ConvertSchedule.
            var scheduleTimeSpan = new TimeSpan(scheduleGroup.days, scheduleGroup.hours, scheduleGroup.minutes, scheduleGroup.seconds);
            // ConvertSchedule yields the span that is added to the start. Formatting the sum with
            // the current culture and parsing it again in AssignEndDateTime drops the DateTime
            // Kind and fractions of a second, so the parsed value is Unspecified and ToLocalTime
            // treats it as UTC.
            endDateTimeUTC = startDateUTC.Add(await scheduleText.scheduleModel.ConvertSchedule(scheduleTimeSpan.Days, scheduleTimeSpan.Hours, scheduleTimeSpan.Minutes, scheduleTimeSpan.Seconds)).ToString();

            return await AssignEndDateTime(endDateTimeUTC);
        }

        /// <summary>
        /// Assign an end date and time as needed to the schedule UI.
        /// </summary>
        /// <param name="endDateTimeUTC">If Null, assign an infinity symbol</param>
        /// <returns>End date and time</returns>
        private Task<(DateTime date, TimeSpan time, int year)> AssignEndDateTime(string? endDateTimeUTC)
        {
            // A present string is parsed, shifted to local time and split; 22:30 UTC in a UTC+2
            // zone becomes 00:30 on the following date, with that date's year.
            if (endDateTimeUTC != null)
            {
                var U = DateTime.Parse(endDateTimeUTC).ToLocalTime();
                return Task.FromResult((U.Date, U.TimeOfDay, U.Year));
            }

            // With no end the year is 0, which the year > 1 check in OnAppearing turns into the
            // infinity sign; DateTime.MinValue and zero time fill the other parts.
            return Task.FromResult((DateTime.MinValue, TimeSpan.Zero, 0));
        }

        /// <summary>
        /// Get the text so it fits the hours because the model only stores seconds
        /// </summary>
        /// <param name="name">Name of the Schedule ie. Type</param>
        /// <param name="startdateUTC">Start Date and Time</param>
        /// <param name="days">How many days</param>
        /// <param name="hours">How many Hours</param>
        /// <param name="minutes">How many Minutes</param>
        /// <param name="seconds">How many Seconds</param>
        /// <param name="scheduleText">Schedule text to use.</param>
        private string GetDurationText(string name, DateTime startdateUTC, int days, int hours, int minutes, int seconds, ScheduleTextModel scheduleText)
        {
            // Pause and Stop rows get a fixed text instead of a computed duration.
            if (name == ScheduleName.Pause || name == ScheduleName.Stop)
                return AppResources.CustomPause_Duration_00;

            // The TimeSpan constructor normalises overflowing parts; 90 minutes become 1 hour 30
            // minutes.
            var timeSpan = new TimeSpan(days, hours, minutes, seconds);
            var date = startdateUTC + timeSpan;
            // The difference is taken between two local times, so when the start is not already of
            // local Kind, an offset change inside the span alters it: 2 days across a change that
            // moves the local offset forward by one hour give 49 hours, shown as 2 days, 1 hours.
            var timeString = (date.ToLocalTime() - startdateUTC.ToLocalTime()).TotalDays;

            // Whole days are the truncated TotalDays; 1.271 days gives 1.
            var dayString = ((int)timeString).ToString() + " " + scheduleText.daysText;
            // Hours are the leftover fraction times 24, truncated, so minutes and seconds are
            // dropped: 1 day 6 hours 30 minutes (TotalDays about 1.271) gives 6 hours.
            var hourString = ((int)((timeString - (int)timeString) * 24)).ToString() + " " + scheduleText.hoursText;
            return dayString + ", " + hourString;
        }

        /// <summary>
        /// Configures the custom schedule.
        /// </summary>
        private void UpdateCustomSchedules()
        {
            // Setup the autchangecommand for each CustomScheduleView
            CustomScheduleViewOne.ChangeCommand = new Command<CustomScheduleView>(OnUpdateDisplay);
            // All three views share one handler, so a change in any of them runs the same
            // recalculation; setting the property again on each appearance replaces the earlier
            // command rather than adding another.
            CustomScheduleViewTwo.ChangeCommand = new Command<CustomScheduleView>(OnUpdateDisplay);
            CustomScheduleViewThree.ChangeCommand = new Command<CustomScheduleView>(OnUpdateDisplay);

            // When the store has no custom list, the views keep their current state and only the
            // grid is shown.
            var mainList = App.ScheduleStore.CustomScheduleList;

            if(mainList != null)
            {
                // The sort below works on this separate list, a snapshot of the store's collection
                // at this moment.
                var list = mainList.ToList();

                // Fix the duration, must be last!
                foreach (CustomScheduleModel customSchedule in list)
                {
                    if (customSchedule != null)
                    {
                        // Every non-null entry's stored duration is overwritten: Activation gets 4
                        // minutes 48 seconds, and any other type, Pause included, gets 1 minute 12
                        // seconds.
                        if (customSchedule.scheduleType == ScheduleName.Activation)
                        {
                            customSchedule.durationDay = 0;
                            customSchedule.durationHour = 0;
                            customSchedule.durationMinute = 4;
                            customSchedule.durationSecond = 48;
                        }
                        else
                        {
                            customSchedule.durationDay = 0;
                            customSchedule.durationHour = 0;
                            customSchedule.durationMinute = 1;
                            customSchedule.durationSecond = 12;
                         }
                    }
                }

                // Result blocks the calling thread until the task finishes; the sort itself is
                // synchronous.
                var customScheduleList = Task.Run(() => SortCustomScheduleList(list)).Result;

                // Only counts 1 to 5 are handled; with 0 or more than 5 entries no branch runs and
                // the three views keep their earlier state and data. In each case the first sorted
                // entry goes to view one, the second to view two and the third to view three.
                switch(customScheduleList.Count)
                {
                    case 1:
                        // A single entry that is not Pause is shown in the Activation state
                        // whatever its type; views two and three are switched off.
                        if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Pause)
                        {
                            CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Pause;
                            CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Off;
                            CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Off;
                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);
                        }
                        else
                        {
                            CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Activation;
                            CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Off;
                            CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Off;
                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);
                        }
                        break;

                    case 2:
                        // With a leading Pause, a second entry of any type other than Activation
                        // is shown as Strengthening.
                        if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Pause)
                        {
                            CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Pause;
                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);
                            if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            CustomScheduleViewTwo.CustomData = customScheduleList.ElementAt(1);
                            CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Off;
                        }
                        else
                        {
                           // Without a leading Pause, the first entry is Activation or else
                           // Strengthening, the second is mapped by type with Pause as fallback,
                           // and view three is off.
                           if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Activation)
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Activation;
                           else
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Strengthening;

                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);

                            if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Strengthening)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            else
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Pause;
                            }

                            CustomScheduleViewTwo.CustomData = customScheduleList.ElementAt(1);
                            CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Off;
                        }
                        break;

                    case 3:
                        // With three entries and a leading pause, all three views are filled, each
                        // mapped by type.
                        if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Pause)
                        {
                            CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Pause;
                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);
                            if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Pause)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Pause;
                            }
                            else
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            CustomScheduleViewTwo.CustomData = customScheduleList.ElementAt(1);
                            if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Pause)
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Pause;
                            else if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Activation)
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Activation;
                            else
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            CustomScheduleViewThree.CustomData = customScheduleList.ElementAt(2);
                        }
                        else
                        {
                            // The first entry is mapped by type with Pause as the fallback;
                            // entries two and three fall back to Strengthening.
                            if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Activation)
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Activation;
                            else if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Strengthening)
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            else
                            CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Pause;

                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);

                            if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Pause)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Pause;
                            }

                            else
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }

                            CustomScheduleViewTwo.CustomData = customScheduleList.ElementAt(1);

                            if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Pause)
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Pause;
                            }
                            else if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }

                            CustomScheduleViewThree.CustomData = customScheduleList.ElementAt(2);
                        }
                        break;

                    case 4:
                        // With four entries only the first three are shown and the fourth has no
                        // view. Under a leading Pause, a Strengthening second entry is shown as
                        // Pause and any non-Pause third entry as Strengthening.
                        if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Pause)
                        {
                            CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Pause;
                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);
                            if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Pause;
                            }
                            CustomScheduleViewTwo.CustomData = customScheduleList.ElementAt(1);
                            if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Pause)
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Pause;
                            }
                            else
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            CustomScheduleViewThree.CustomData = customScheduleList.ElementAt(2);
                        }
                        else
                        {
                            // Without a leading Pause, views one and two fall back to Activation
                            // and view three to Strengthening for unmatched types.
                            if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Strengthening)
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            else if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Pause)
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Pause;
                            else
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Activation;

                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);

                            if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Strengthening)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            else if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Pause)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Pause;
                            }
                            else
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            CustomScheduleViewTwo.CustomData = customScheduleList.ElementAt(1);

                            if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Pause)
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Pause;
                            }
                            else
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            CustomScheduleViewThree.CustomData = customScheduleList.ElementAt(2);
                        }
                        break;

                    case 5:
                        // With five entries and a leading Pause, only two entries are shown and
                        // view three is set to Overflow; its CustomData is left unchanged.
                        if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Pause)
                        {
                            CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Pause;
                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);
                            if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            CustomScheduleViewTwo.CustomData = customScheduleList.ElementAt(1);
                            CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Overflow;
                        }
                        else
                        {
                            // Without a leading Pause the first three entries are shown with no
                            // Overflow state, and entries four and five have no view.
                            if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Activation)
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Activation;
                            else if (customScheduleList.ElementAt(0).scheduleType == ScheduleName.Strengthening)
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            else
                                CustomScheduleViewOne.CustomScheduleState = CustomScheduleView.State.Pause;

                            CustomScheduleViewOne.CustomData = customScheduleList.ElementAt(0);

                            if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else if (customScheduleList.ElementAt(1).scheduleType == ScheduleName.Pause)
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Pause;
                            }
                            else
                            {
                                CustomScheduleViewTwo.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            CustomScheduleViewTwo.CustomData = customScheduleList.ElementAt(1);

                            if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Activation)
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Activation;
                            }
                            else if (customScheduleList.ElementAt(2).scheduleType == ScheduleName.Pause)
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Pause;
                            }
                            else
                            {
                                CustomScheduleViewThree.CustomScheduleState = CustomScheduleView.State.Strengthening;
                            }
                            CustomScheduleViewThree.CustomData = customScheduleList.ElementAt(2);
                        }
                        break;
                }
            }

            // The custom grid is made visible on every call, including when the store has no
            // custom list.
            CustomScheduleGrid.IsVisible = true;
        }

        /// <summary>
        /// Resets the schedule collection view
        /// </summary>
        private void ResetScheduleCollectionView()
        {
            // Shows the general guide text and hides the custom and reset parts, so the guide tab
            // carries only information and FAQ content.
            StimulationGuide_Information.IsVisible = true;
            StimulationGuide_Information_CustomSchedule.IsVisible = false;

            StimulationGuide_ResetSchedule.IsVisible = false;
            // The list is hidden and its rows are dropped, so rows from an earlier appearance are
            // not kept.
            ScheduleCollectionView.IsVisible = false;
            ScheduleCollectionView.ItemsSource = null;
            // The custom schedule grid is hidden as well; in this code only UpdateCustomSchedules
            // makes it visible again.
            CustomScheduleGrid.IsVisible = false;

            // Header colours flip to gray for the schedule tab and black for the guide tab; the
            // selected tab itself is not changed here.
            ScheduleTabItem.HeaderTextColor = Color.Gray;
            GuideTabItem.HeaderText = AppResources.StimulationSchedule_GuideTitle;
            GuideTabItem.HeaderTextColor = Color.Black;
        }

        /// <summary>
        /// When Event is fired, the custom schedule data is updated
        /// </summary>
        async private void OnUpdateDisplay(CustomScheduleView customSchedule)
        {
            // The view that raised the change is not used; every change runs the same full
            // recalculation, awaited inside an async void handler.
            await UpdateCustomScheduleRecalculate();
        }

        /// <summary>
        /// Clicked event to open back on second tab AppClinician
        /// </summary>
        private void ResetScheduleButton_Clicked(object sender, EventArgs e)
        {
            // Index 1 is the guide tab because it was added second; the returned task is not
            // awaited, so the handler returns before the switch completes.
            TabView.SetSelectedTabAsync(1);
        }
    }
}
