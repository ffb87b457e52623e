/*
 * Shows the user's stimulation schedule as a list of period headers and week rows, with a second
 * tab holding a guide, FAQ items and a reset button. On appearing it shows a spinner, renders the
 * cached response, then asks the cacher for a server load and re-renders only when the result is
 * reported as updated. Every load passes through OnScheduleLoaded, which either swaps this page
 * for the headset information page or builds the rows, fills the guide, scrolls to the current
 * week and fades the spinner out. A headset stimulation-stopped subscription, held from
 * construction until OnRemoved, triggers a reload.
 */
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Headset;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xam.Plugin.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationScheduleSubPage : BaseSubPage
    {
        /// <summary>
        /// Replaced wholesale in InitSchedule rather than cleared; ScrollToToday searches whichever
        /// instance is current.
        /// </summary>
        private FasterObservableCollection<BaseStimulationScheduleViewModel> scheduleViewModels
             = new FasterObservableCollection<BaseStimulationScheduleViewModel>();

        /// <summary>
        /// These controls are created in code by InitializeComponent and are null until it runs.
        /// </summary>
        private TabViewControl TabView;
        private TabItem ScheduleTabItem;
        private CollectionView ScheduleCollectionView;
        private Grid SpinnerPane;
        private TabItem GuideTabItem;
        private ScrollView GuideScrollView;
        private StackLayout StimulationGuide_Information;
        private StackLayout StimulationGuide_Information_CustomSchedule;
        private Label StimulationGuide_CustomSchedule_StartDateLabel;
        private Label StimulationGuide_CustomSchedule_ActivationLabel;
        private Label StimulationGuide_CustomSchedule_StrengtheningLabel;
        private StackLayout StimulationGuide_ResetSchedule;
        private Label StimulationGuide_ResetSchedule_Label_01;
        private Label StimulationGuide_ResetSchedule_Label_02;
        private LargeButton ResetScheduleButton;
        private CollapsibleItem FaqItem_12;
        private CollapsibleItem FaqItem_09;
        private CollapsibleItem FaqItem_10;

        public StimulationScheduleSubPage()
        {
            // Runs first because every control field used below is assigned here.
            InitializeComponent();

            Title = Lang.MainMenuItem_StimulationSchedule;

            ScheduleCollectionView.ItemTemplate = new StimulationScheduleTemplateSelector();

            // Detached in OnRemoved; each stop reloads the schedule from the server.
            App.AppManager.Headset.StimulationStopped += Headset_OnStimulationStopped;

            // Index 1 is the guide tab, the second item added in InitializeComponent.
            if (!Config.ShowStimulationGuide) TabView.RemoveTab(1);
        }

        public override async void OnAppearing()
        {
            // The spinner covers the list until HideSpinner runs at the end of InitSchedule.
            ShowSpinner();
            // Cached data is rendered first; the server load then re-renders only when it reports
            // a change.
            await LoadCachedSchedule();
            await LoadScheduleFromServer();

            // When the reset UI is off, FaqItem_10 is hidden, so FaqItem_09 is the last visible
            // FAQ item and gets the scroll-into-view handler.
            var lastCollapsibleItem = Config.ShowResetStimulationScheduleUi ? FaqItem_10 : FaqItem_09;
            lastCollapsibleItem.Expanded += LastCollapsibleItem_Expanded;

            // The reset section and FaqItem_10 share the same config flag, so they show or hide
            // together.
            StimulationGuide_ResetSchedule.IsVisible = Config.ShowResetStimulationScheduleUi;
            FaqItem_10.IsVisible = Config.ShowResetStimulationScheduleUi;
        }

        private async Task LoadCachedSchedule()
        {
            var cachedSchedule = await App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadCachedResponse();
            if (cachedSchedule != null)
            {
                await Task.Delay(1);
                await WaitForTransitionIn();
                await OnScheduleLoaded(cachedSchedule);
            }
        }

        private async Task LoadScheduleFromServer()
        {
            await App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadResponse(async (loadedSchedule, isUpdated) =>
            {
                // When the callback reports no update, the rows already built from the cache stay
                // as they are.
                if (isUpdated == false) return;
                await WaitForTransitionIn();
                await OnScheduleLoaded(loadedSchedule);
            });
        }

        private async Task OnScheduleLoaded(StimulationScheduleResponseModel scheduleModel)
        {
            // The headset page replaces this one: it is presented with a fade, then this page is
            // removed from the container.
            if (ShallShowHeadsetInfo(scheduleModel))
            {
                if (ParentContainer != null)
                {
                    await ParentContainer.PresentSubPage(new HeadsetInformationSubPage(), SubPageTransition.Fade);
                    // ParentContainer is checked again because it is read after the await.
                    ParentContainer?.RemoveSubPage(this);
                }
            }
            else
            {
                await InitSchedule(scheduleModel);
            }
        }

        private bool ShallShowHeadsetInfo(StimulationScheduleResponseModel scheduleModel)
        {
            // All four conditions must hold: shop enabled, zero stimulated time, no stimulation
            // running and no headset in the user settings.
            return Config.ShowShop
                && scheduleModel.StimulatedTime == 0
                && !App.AppManager.Headset.IsStimulating
                && !App.AppManager.UserManager.CurrentUserSettings.HasHeadset;
        }

        private async Task InitSchedule(StimulationScheduleResponseModel scheduleModel)
        {
            // With no periods, the method returns before HideSpinner, so the spinner stays
            // visible.
            if (scheduleModel.Periods == null) return;

            var viewModels = new List<BaseStimulationScheduleViewModel>();

            var periodIndex = 0;
            foreach (var period in scheduleModel.Periods)
            {
                // The first period contributes only week rows; each later period gets a header row
                // before its weeks. For example, periods of 2 and 3 weeks give [week, week,
                // period, week, week, week].
                if (periodIndex > 0)
                {
                    var periodViewModel = new StimulationSchedulePeriodViewModel(period);
                    viewModels.Add(periodViewModel);
                }

                // The null-forgiving operators assume every period and its Weeks are non-null; a
                // null here throws.
                foreach (var week in period!.Weeks!)
                {
                    var weekViewModel = new StimulationScheduleWeekViewModel(week, IsCurrentWeek(week));
                    viewModels.Add(weekViewModel);
                }

                periodIndex++;
            }

            // The new collection is filled first and then assigned to ItemsSource in a single
            // step.
            scheduleViewModels = new FasterObservableCollection<BaseStimulationScheduleViewModel>();
            scheduleViewModels.AddRange(viewModels);
            ScheduleCollectionView.ItemsSource = scheduleViewModels;

            InitGuide(scheduleModel);
            ScrollToToday();
            await HideSpinner();
        }

        private void InitGuide(StimulationScheduleResponseModel scheduleModel)
        {
            ResetScheduleButton.IsEnabled = scheduleModel.CanReset;

            // Only the last period decides which guide text is shown; when Periods is non-null, it
            // must contain at least one entry for Last to succeed.
            var lastCustomPeriod = scheduleModel.Periods?.Last();
            if (lastCustomPeriod != null && IsCustomSchedule(lastCustomPeriod))
            {
                StimulationGuide_Information.IsVisible = false;
                StimulationGuide_Information_CustomSchedule.IsVisible = true;

                // The start is the date of the period's first week, formatted as abbreviated month
                // and day in the UI culture with its first letter upper-cased; it is null when
                // there are no weeks.
                var customScheduleStart = lastCustomPeriod.Weeks?.FirstOrDefault()?.LocalWeekStartDate?.Date.ToString("MMM dd", LangUtils.GetCurrentUiCulture()).FirstCharToUpper();
                StimulationGuide_CustomSchedule_StartDateLabel.Text = string.Format(Lang.StimulationSchedule_StartDateText, customScheduleStart);
                StimulationGuide_CustomSchedule_ActivationLabel.Text = string.Format(Lang.StimulationSchedule_ActivationText, lastCustomPeriod.MaxNumIntensivePerWeek, lastCustomPeriod.NumIntensiveWeeks);
                StimulationGuide_CustomSchedule_StrengtheningLabel.Text = string.Format(Lang.StimulationSchedule_StrengtheningText, lastCustomPeriod.MaxNumMaintenancePerWeek);


                // FAQ item 12 shows only with the standard guide text.
                FaqItem_12.IsVisible = false;
            }
            else
            {
                StimulationGuide_Information.IsVisible = true;
                StimulationGuide_Information_CustomSchedule.IsVisible = false;
                FaqItem_12.IsVisible = true;
            }

            // The reset texts change only when reset is blocked with block type "active-patient";
            // otherwise they keep the texts set in InitializeComponent.
            if (!scheduleModel.CanReset && scheduleModel.ResetBlockType == "active-patient")
            {
                StimulationGuide_ResetSchedule_Label_01.Text = Lang.StimulationGuide_ResetCustomSchedule_Text_01;
                StimulationGuide_ResetSchedule_Label_02.Text = Lang.StimulationGuide_ResetCustomSchedule_Text_02;
            }
        }

        private bool IsCustomSchedule(StimulationSchedulePeriodModel periodModel)
        {
            // The default schedule is exactly 3 intensive weeks, at most 5 intensive sessions per
            // week and at most 2 maintenance sessions per week; any other value, such as 4
            // intensive weeks, counts as custom.
            var defaultSchedule = periodModel.NumIntensiveWeeks == 3
                && periodModel.MaxNumIntensivePerWeek == 5
                && periodModel.MaxNumMaintenancePerWeek == 2;

            return !defaultSchedule;
        }

        private bool IsCurrentWeek(StimulationScheduleWeekModel week)
        {
            // A week that lacks either date never counts as current.
            if (week.LocalWeekStartDate == null || week.LocalWeekEndDate == null) return false;

            var now = DateTime.Now.Date;

            // Only dates are compared, so both the start day and the end day are included: a week
            // from the 3rd to the 9th is current on the 9th.
            if (now >= week.LocalWeekStartDate?.Date)
            {
                now = DateTime.Now.Date;

                if (week.LocalWeekEndDate?.Date == null) return false;
                return now <= week.LocalWeekEndDate?.Date;
            }

            return false;
        }

        private void ShowSpinner()
        {
            SpinnerPane.IsVisible = true;
        }

        private async Task HideSpinner()
        {
            // The spinner stays for 500 ms after the list is built, then fades out over another
            // 500 ms before it is hidden.
            await Task.Delay(500);
            await SpinnerPane.FadeTo(0, 500, Easing.Linear);
            SpinnerPane.IsVisible = false;
        }

        private void ScrollToToday()
        {
            // Picks the first week row whose IsCurrentWeek was set from IsCurrentWeek when the row
            // was built.
            var currentWeek = scheduleViewModels.FirstOrDefault(baseViewModel =>
            {
                return baseViewModel is StimulationScheduleWeekViewModel weekViewModel && weekViewModel.IsCurrentWeek;
            }) as StimulationScheduleWeekViewModel;

            if (currentWeek != null)
            {
                ScheduleCollectionView.ScrollTo(currentWeek, position: ScrollToPosition.Center, animate: false);
            }
            else
            {
                // With no current week, the view centres the item six before the end; with 20
                // rows, that is index 14.
                ScheduleCollectionView.ScrollTo(scheduleViewModels.Count - 6, position: ScrollToPosition.Center, animate: false);
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // Once removed, the page no longer reloads when stimulation stops.
            App.AppManager.Headset.StimulationStopped -= Headset_OnStimulationStopped;
        }

        private async void Headset_OnStimulationStopped()
        {
            await LoadScheduleFromServer();
        }

        private void TabView_OnPositionChanged(object sender, Xam.Plugin.TabView.PositionChangedEventArgs e)
        {
            // The selected tab header turns black and the other turns gray.
            ScheduleTabItem.HeaderTextColor = TabView.SelectedTabIndex == 0 ? Color.Black : Color.Gray;
            GuideTabItem.HeaderTextColor = TabView.SelectedTabIndex == 0 ? Color.Gray : Color.Black;
        }

        private void LastCollapsibleItem_Expanded(Element element)
        {
            // Animated scroll so that the expanded body of the last FAQ item comes into view.
            GuideScrollView.ScrollToAsync(element, ScrollToPosition.MakeVisible, true);
        }

        private async void ResetScheduleButton_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true only for the yes button, so nothing is reset without
            // confirmation.
            if (await Application.Current.MainPage.DisplayAlert(
                Lang.ResetStimulationScheduleAlert_Title,
                Lang.ResetStimulationScheduleAlert_Text_01 + Environment.NewLine + Environment.NewLine + Lang.ResetStimulationScheduleAlert_Text_02,
                Lang.ResetStimulationScheduleAlert_YesButton,
                Lang.ResetStimulationScheduleAlert_NoButton))
            {
                try
                {
                    // Order: reset on the server, reload the schedule, refresh the
                    // next-stimulation cache, then confirm. Any exception skips the success alert
                    // and is shown through Alert.ShowFromException.
                    await App.AppManager.MainApiClient.ResetStimulationSchedule();
                    await LoadScheduleFromServer();
                    await App.AppManager.UserManager.NextStimulationCacher.LoadResponse();

                    await Application.Current.MainPage.DisplayAlert(
                        Lang.ResetStimulationScheduleSuccess_Title,
                        Lang.ResetStimulationScheduleSuccess_Text,
                        Lang.Alert_close);
                }
                catch (Exception ex)
                {
                    await Alert.ShowFromException(ex);
                }
            }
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
                HeaderText = Lang.StimulationSchedule_ScheduleTitle,
                HeaderTabTextFontSize = 16,
                HeaderTabTextFontFamily = (string)Application.Current.Resources["TitleFont"],
                HeaderTextColor = (Color)Application.Current.Resources["FlowDefaultDarkTextColor"],
                Content = scheduleGrid
            };

            // Guide tab
            StimulationGuide_Information = new StackLayout();
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Heading_01, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 10, 0, 0) });
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Text_01, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Heading_02, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 15, 0, 0) });
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Text_02_01, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Text_02_02, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Text_02_03, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Heading_03, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 15, 0, 0) });
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Text_03_01, Style = GetStyle("TextLabelBlack") });
            StimulationGuide_Information.Children.Add(new Label { Text = Lang.StimulationGuide_Text_03_02, Style = GetStyle("TextLabelBlack") });

            StimulationGuide_CustomSchedule_StartDateLabel = new Label { Style = GetStyle("TextLabelBlack") };
            StimulationGuide_CustomSchedule_ActivationLabel = new Label { Style = GetStyle("TextLabelBlack") };
            StimulationGuide_CustomSchedule_StrengtheningLabel = new Label { Style = GetStyle("TextLabelBlack") };

            StimulationGuide_Information_CustomSchedule = new StackLayout { IsVisible = false };
            StimulationGuide_Information_CustomSchedule.Children.Add(new Label { Text = Lang.StimulationGuide_CustomSchedule_Heading_01, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 10, 0, 0) });
            StimulationGuide_Information_CustomSchedule.Children.Add(StimulationGuide_CustomSchedule_StartDateLabel);
            StimulationGuide_Information_CustomSchedule.Children.Add(StimulationGuide_CustomSchedule_ActivationLabel);
            StimulationGuide_Information_CustomSchedule.Children.Add(StimulationGuide_CustomSchedule_StrengtheningLabel);

            StimulationGuide_ResetSchedule_Label_01 = new Label { Text = Lang.StimulationGuide_ResetSchedule_Text_01, Style = GetStyle("TextLabelBlack") };
            StimulationGuide_ResetSchedule_Label_02 = new Label { Text = Lang.StimulationGuide_ResetSchedule_Text_02, Style = GetStyle("TextLabelBlack") };

            ResetScheduleButton = new LargeButton
            {
                Text = Lang.StimulationGuide_ResetSchedule_Button,
                Margin = new Thickness(0, 15, 0, 0),
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center
            };
            ResetScheduleButton.Clicked += ResetScheduleButton_Clicked;

            StimulationGuide_ResetSchedule = new StackLayout();
            StimulationGuide_ResetSchedule.Children.Add(new Label { Text = Lang.StimulationGuide_ResetSchedule_Heading, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 15, 0, 0) });
            StimulationGuide_ResetSchedule.Children.Add(StimulationGuide_ResetSchedule_Label_01);
            StimulationGuide_ResetSchedule.Children.Add(StimulationGuide_ResetSchedule_Label_02);
            StimulationGuide_ResetSchedule.Children.Add(ResetScheduleButton);

            FaqItem_12 = new CollapsibleItem
            {
                Heading = Lang.StimulationGuide_Faq_Heading_12,
                Body1 = Lang.StimulationGuide_Faq_Heading_Body_12_01,
                Body2 = Lang.StimulationGuide_Faq_Heading_Body_12_02
            };
            FaqItem_09 = new CollapsibleItem
            {
                Heading = Lang.StimulationGuide_Faq_Heading_09,
                Body1 = Lang.StimulationGuide_Faq_Heading_Body_09
            };
            FaqItem_10 = new CollapsibleItem
            {
                Heading = Lang.StimulationGuide_Faq_Heading_10,
                Body1 = Lang.StimulationGuide_Faq_Heading_Body_10
            };

            var guideLayout = new StackLayout { Padding = new Thickness(15, 0, 15, 25), Spacing = 10 };
            guideLayout.Children.Add(StimulationGuide_Information);
            guideLayout.Children.Add(StimulationGuide_Information_CustomSchedule);
            guideLayout.Children.Add(StimulationGuide_ResetSchedule);
            guideLayout.Children.Add(new Label { Text = Lang.StimulationGuide_Heading_Faq, Style = GetStyle("TitleLabelBlack"), Margin = new Thickness(0, 15, 0, 0) });
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_01, Body1 = Lang.StimulationGuide_Faq_Heading_Body_01 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_11, Body1 = Lang.StimulationGuide_Faq_Heading_Body_11 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_02, Body1 = Lang.StimulationGuide_Faq_Heading_Body_02 });
            guideLayout.Children.Add(FaqItem_12);
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_03, Body1 = Lang.StimulationGuide_Faq_Heading_Body_03_01, Body2 = Lang.StimulationGuide_Faq_Heading_Body_03_02 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_04, Body1 = Lang.StimulationGuide_Faq_Heading_Body_04 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_05, Body1 = Lang.StimulationGuide_Faq_Heading_Body_05_01, Body2 = Lang.StimulationGuide_Faq_Heading_Body_05_02 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_06, Body1 = Lang.StimulationGuide_Faq_Heading_Body_06 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_07, Body1 = Lang.StimulationGuide_Faq_Heading_Body_07 });
            guideLayout.Children.Add(new CollapsibleItem { Heading = Lang.StimulationGuide_Faq_Heading_08, Body1 = Lang.StimulationGuide_Faq_Heading_Body_08 });
            guideLayout.Children.Add(FaqItem_09);
            guideLayout.Children.Add(FaqItem_10);

            GuideScrollView = new ScrollView { Content = guideLayout };

            GuideTabItem = new TabItem
            {
                HeaderText = Lang.StimulationSchedule_GuideTitle,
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
            // The resource found under the key is cast to Style; a resource of any other type
            // makes the cast throw.
            return (Style)Application.Current.Resources[key];
        }
    }
}
