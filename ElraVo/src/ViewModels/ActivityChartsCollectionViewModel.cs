using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElraVo.Database;
using ElraVo.Localization;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// The activity chart of one day at a time, kept per user in the ActivityChartsDatabase. Days
    /// are moved through with the previous and next commands, up to today.
    /// </summary>
    public class ActivityChartsCollectionViewModel : INotifyPropertyChanged
    {
        private readonly ActivityChartsDatabase database;
        private ObservableCollection<ActivityChartEntryViewModel> currentDayActivities = new ObservableCollection<ActivityChartEntryViewModel>();
        private ActivityChartEntryViewModel selectedItem;
        private object elementToScrollTo;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime CurrentDay { get; private set; } = DateTime.Today;

        public string CurrentDayString => CurrentDay == DateTime.Today ? Lang.Today : CurrentDay.ToString("dddd d MMMM", LangUtils.GetCurrentUiCulture());

        /// <summary>
        /// There is no next day to go to from today.
        /// </summary>
        public bool IsCurrentDayInPast => CurrentDay < DateTime.Today;

        public ObservableCollection<ActivityChartEntryViewModel> CurrentDayActivities
        {
            get => currentDayActivities;
            private set
            {
                currentDayActivities = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the selected row is marked IsSelected.
        /// </summary>
        public ActivityChartEntryViewModel SelectedItem
        {
            get => selectedItem;
            set
            {
                if (selectedItem == value) return;
                if (selectedItem != null) selectedItem.IsSelected = false;
                selectedItem = value;
                if (selectedItem != null) selectedItem.IsSelected = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsItemSelected));
            }
        }

        public bool IsItemSelected => SelectedItem != null;

        /// <summary>
        /// The list scrolls to each new value; a loaded day scrolls to the current hour.
        /// </summary>
        public object ElementToScrollTo
        {
            get => elementToScrollTo;
            private set
            {
                elementToScrollTo = value;
                OnPropertyChanged();
            }
        }

        public ICommand PreviousDayCommand { get; }
        public ICommand NextDayCommand { get; }

        public ActivityChartsCollectionViewModel()
        {
            database = new ActivityChartsDatabase(App.AppManager.UserManager.CurrentUser?.Id);
            PreviousDayCommand = new Command(() => LoadDay(CurrentDay.AddDays(-1)));
            NextDayCommand = new Command(() =>
            {
                if (IsCurrentDayInPast)
                {
                    LoadDay(CurrentDay.AddDays(1));
                }
            });
        }

        public void Initialize()
        {
            LoadDay(CurrentDay);
        }

        /// <summary>
        /// Stores the shown day with all its rows, replacing what was stored for that day.
        /// </summary>
        public void SaveDay()
        {
            database.AddActivityChartDay(new ActivityChartDayModel(CurrentDayActivities.ToList()));
            _ = database.Save();
            App.AppManager.TrackingManager.TrackUpdatedDayInActivityChart(CurrentDay);
        }

        /// <summary>
        /// A day with nothing stored gets 24 empty hour rows.
        /// </summary>
        private void LoadDay(DateTime day)
        {
            SelectedItem = null;
            CurrentDay = day.Date;

            ActivityChartDayModel dayModel;
            try
            {
                dayModel = database.GetActivityChartDay(CurrentDay) ?? ActivityChartDayModel.CreateInstance(CurrentDay);
            }
            catch (KeyNotFoundException)
            {
                dayModel = ActivityChartDayModel.CreateInstance(CurrentDay);
            }

            CurrentDayActivities = new ObservableCollection<ActivityChartEntryViewModel>(dayModel.DayActivities.Select(entry => new ActivityChartEntryViewModel(entry)));
            OnPropertyChanged(nameof(CurrentDay));
            OnPropertyChanged(nameof(CurrentDayString));
            OnPropertyChanged(nameof(IsCurrentDayInPast));
            ElementToScrollTo = CurrentDayActivities.ElementAtOrDefault(DateTime.Now.Hour);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
