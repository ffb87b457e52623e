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
        /// Replaced wholesale in InitSchedule rather than cleared, so a reload swaps the collection
        /// view's ItemsSource in one step.
        /// </summary>
        private FasterObservableCollection<BaseStimulationScheduleViewModel> scheduleViewModels
             = new FasterObservableCollection<BaseStimulationScheduleViewModel>();

        public StimulationScheduleSubPage()
        {
            InitializeComponent();

            Title = Lang.MainMenuItem_StimulationSchedule;

            ScheduleCollectionView.ItemTemplate = new StimulationScheduleTemplateSelector();

            App.AppManager.Headset.StimulationStopped += Headset_OnStimulationStopped;

            if (!Config.ShowStimulationGuide) TabView.RemoveTab(1);
        }

        public override async void OnAppearing()
        {
            ShowSpinner();
            // Cached data is shown first so the page has content while the server request runs;
            // the server result replaces it only when it differs.
            await LoadCachedSchedule();
            await LoadScheduleFromServer();

            var lastCollapsibleItem = Config.ShowResetStimulationScheduleUi ? FaqItem_10 : FaqItem_09;
            lastCollapsibleItem.Expanded += LastCollapsibleItem_Expanded;

            StimulationGuide_ResetSchedule.IsVisible = Config.ShowResetStimulationScheduleUi;
            FaqItem_10.IsVisible = Config.ShowResetStimulationScheduleUi;
        }

        private async Task LoadCachedSchedule()
        {
            var cachedSchedule = await App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadCachedResponse();
            if (cachedSchedule != null)
            {
                // Yields once so the page can finish appearing before the cached schedule is
                // awaited against the page transition.
                await Task.Delay(1);
                await WaitForTransitionIn();
                await OnScheduleLoaded(cachedSchedule);
            }
        }

        private async Task LoadScheduleFromServer()
        {
            await App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadResponse(async (loadedSchedule, isUpdated) =>
            {
                // An unchanged server response is ignored, which keeps the cached list and its
                // scroll position instead of rebuilding it.
                if (isUpdated == false) return;
                await WaitForTransitionIn();
                await OnScheduleLoaded(loadedSchedule);
            });
        }

        private async Task OnScheduleLoaded(StimulationScheduleResponseModel scheduleModel)
        {
            if (ShallShowHeadsetInfo(scheduleModel))
            {
                if (ParentContainer != null)
                {
                    await ParentContainer.PresentSubPage(new HeadsetInformationSubPage(), SubPageTransition.Fade);
                    // Removal happens only after the headset page has been presented, so the
                    // container is never left without a visible sub page.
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
            // All four conditions must hold; an ongoing stimulation or any recorded stimulated
            // time keeps the user on the schedule even without a registered headset.
            return Config.ShowShop
                && scheduleModel.StimulatedTime == 0
                && !App.AppManager.Headset.IsStimulating
                && !App.AppManager.UserManager.CurrentUserSettings.HasHeadset;
        }

        private async Task InitSchedule(StimulationScheduleResponseModel scheduleModel)
        {
            // With no periods the spinner stays visible and the guide is left untouched.
            if (scheduleModel.Periods == null) return;

            var viewModels = new List<BaseStimulationScheduleViewModel>();

            var periodIndex = 0;
            foreach (var period in scheduleModel.Periods)
            {
                // The first period gets no header row, so its weeks start the list directly; every
                // later period is introduced by its own header.
                if (periodIndex > 0)
                {
                    var periodViewModel = new StimulationSchedulePeriodViewModel(period);
                    viewModels.Add(periodViewModel);
                }

                // Weeks are assumed present on every period; a null period or week list throws
                // here.
                foreach (var week in period!.Weeks!)
                {
                    var weekViewModel = new StimulationScheduleWeekViewModel(week, IsCurrentWeek(week));
                    viewModels.Add(weekViewModel);
                }

                periodIndex++;
            }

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

            // Only the last period decides whether the guide describes a custom schedule, because
            // it is the plan currently in force.
            var lastCustomPeriod = scheduleModel.Periods?.Last();
            if (lastCustomPeriod != null && IsCustomSchedule(lastCustomPeriod))
            {
                StimulationGuide_Information.IsVisible = false;
                StimulationGuide_Information_CustomSchedule.IsVisible = true;

                // Formats the start as a short month and day in the UI culture, capitalised for
                // languages that write month names in lower case.
                var customScheduleStart = lastCustomPeriod.Weeks?.FirstOrDefault()?.LocalWeekStartDate?.Date.ToString("MMM dd", LangUtils.GetCurrentUiCulture()).FirstCharToUpper();
                StimulationGuide_CustomSchedule_StartDateLabel.Text = string.Format(Lang.StimulationSchedule_StartDateText, customScheduleStart);
                StimulationGuide_CustomSchedule_ActivationLabel.Text = string.Format(Lang.StimulationSchedule_ActivationText, lastCustomPeriod.MaxNumIntensivePerWeek, lastCustomPeriod.NumIntensiveWeeks);
                StimulationGuide_CustomSchedule_StrengtheningLabel.Text = string.Format(Lang.StimulationSchedule_StrengtheningText, lastCustomPeriod.MaxNumMaintenancePerWeek);


                FaqItem_12.IsVisible = false;
            }

            // A reset blocked for an active patient swaps the reset explanation for the custom
            // schedule wording.
            if (!scheduleModel.CanReset && scheduleModel.ResetBlockType == "active-patient")
            {
                StimulationGuide_ResetSchedule_Label_01.Text = Lang.StimulationGuide_ResetCustomSchedule_Text_01;
                StimulationGuide_ResetSchedule_Label_02.Text = Lang.StimulationGuide_ResetCustomSchedule_Text_02;
            }
        }

        private bool IsCustomSchedule(StimulationSchedulePeriodModel periodModel)
        {
            // A period is default only when it has exactly 3 intensive weeks, at most 5 intensive
            // sessions per week and at most 2 maintenance sessions per week; any other value marks
            // it custom.
            var defaultSchedule = periodModel.NumIntensiveWeeks == 3
                && periodModel.MaxNumIntensivePerWeek == 5
                && periodModel.MaxNumMaintenancePerWeek == 2;

            return !defaultSchedule;
        }

        /// <summary>
        /// Compares calendar dates only, so a week counts as current on both its start and end day,
        /// inclusive.
        /// </summary>
        private bool IsCurrentWeek(StimulationScheduleWeekModel week)
        {
            if (week.LocalWeekStartDate == null || week.LocalWeekEndDate == null) return false;

            var now = DateTime.Now.Date;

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
            // Keeps the spinner up briefly after the list is set so the scroll can settle before
            // it fades out over half a second.
            await Task.Delay(500);
            await SpinnerPane.FadeTo(0, 500, Easing.Linear);
            SpinnerPane.IsVisible = false;
        }

        private void ScrollToToday()
        {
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
                // Without a current week the list scrolls to the sixth item from the end; with
                // fewer than six items this index is negative.
                ScheduleCollectionView.ScrollTo(scheduleViewModels.Count - 6, position: ScrollToPosition.Center, animate: false);
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // Unsubscribes from the app-wide headset so this page is not kept alive or reloaded
            // after removal.
            App.AppManager.Headset.StimulationStopped -= Headset_OnStimulationStopped;
        }

        /// <summary>
        /// A finished stimulation changes the schedule, so it is fetched again; an unchanged
        /// response leaves the list as is.
        /// </summary>
        private async void Headset_OnStimulationStopped()
        {
            await LoadScheduleFromServer();
        }

        private void TabView_OnPositionChanged(object sender, Xam.Plugin.TabView.PositionChangedEventArgs e)
        {
            ScheduleTabItem.HeaderTextColor = TabView.SelectedTabIndex == 0 ? Color.Black : Color.Gray;
            GuideTabItem.HeaderTextColor = TabView.SelectedTabIndex == 0 ? Color.Gray : Color.Black;
        }

        /// <summary>
        /// Scrolls the guide so the expanded last FAQ item is not hidden below the bottom edge.
        /// </summary>
        private void LastCollapsibleItem_Expanded(Element element)
        {
            GuideScrollView.ScrollToAsync(element, ScrollToPosition.MakeVisible, true);
        }

        private async void ResetScheduleButton_Clicked(object sender, EventArgs e)
        {
            if (await Application.Current.MainPage.DisplayAlert(
                Lang.ResetStimulationScheduleAlert_Title,
                Lang.ResetStimulationScheduleAlert_Text_01 + Environment.NewLine + Environment.NewLine + Lang.ResetStimulationScheduleAlert_Text_02,
                Lang.ResetStimulationScheduleAlert_YesButton,
                Lang.ResetStimulationScheduleAlert_NoButton))
            {
                try
                {
                    await App.AppManager.MainApiClient.ResetStimulationSchedule();
                    // The schedule and the next stimulation are both reloaded after a reset so
                    // neither keeps showing the old plan.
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
    }
}
