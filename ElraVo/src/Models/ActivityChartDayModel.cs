/*
 * Holds one day of activity chart data as 24 hourly entries, each with a depression score, a
 * mastery score and text. A day is built either empty through CreateInstance, which adds one entry
 * per hour from the given time, or from exactly 24 view models, whose first entry gives the day's
 * time.
 */
using System;
using System.Collections.Generic;
using ElraVo.Models;
using ElraVo.ViewModels;

namespace ElraVo.Models
{
    public class ActivityChartDayModel
    {
        public DateTime DateTime;
        private const int numberOfHrs = 24;

        public List<ActivityChartEntryModel> DayActivities
        {
            get;
        } = new List<ActivityChartEntryModel>(numberOfHrs);

        public ActivityChartDayModel()
        {
            
        }

        public static ActivityChartDayModel CreateInstance(DateTime day)
        {
            ActivityChartDayModel model = new ActivityChartDayModel();
            model.InitEmpty(day);
            return model;
        }
        void InitEmpty(DateTime day)
        {
            // The day's time must be set before the loop, because each entry's time is an offset
            // from it.
            DateTime = day;
            for (int i = 0; i < numberOfHrs; i++)
            {
                {
                    // For example, a day starting at 00:00 gets entries at 00:00, 01:00 and so on
                    // up to 23:00.
                    DayActivities.Add(new ActivityChartEntryModel {DateTime = DateTime.AddHours(i)});
                }
            }
        }
        public ActivityChartDayModel(List<ActivityChartEntryViewModel> activitiesViewModels)

        {
            // On a wrong count the error is tracked and the constructor returns early, leaving
            // DayActivities empty and DateTime at its default.
            if (activitiesViewModels.Count != numberOfHrs)
            {
                App.AppManager.TrackingManager.TrackError(
                    new ArgumentException($"activitiesViewModels must have {numberOfHrs} elements. {activitiesViewModels.Count} were given."), true);
                return;
            }
            activitiesViewModels.ForEach(viewModel => DayActivities.Add(viewModel.ToModel()));
            // The day's time comes from the first view model, so the list must be in hour order.
            DateTime = DayActivities[0].DateTime;
        }

    }

    public class ActivityChartEntryModel
    {
        public DateTime DateTime { get; set; }
        public int DepressionScore { get; set; }
        public int MasteryScore { get; set; }
        /// <summary>
        /// New entries start with an empty string instead of null.
        /// </summary>
        public string EntryText { get; set; } = "";

    }
}
