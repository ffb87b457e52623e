/*
 * Counts the completed stimulation sessions in a schedule and exposes that number, plus a
 * localized text built from it, for binding. Constructing with a schedule counts over all dates,
 * and SetRange recounts for a new window. The count walks every period's weeks, keeps the weeks
 * that lie fully inside the range, and tallies their sessions whose status is "completed". Only
 * changes to the text raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Models;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// ViewModel for tracking stimulation sessions based on schedule
    /// This is a wrapper around StimulationScheduleResponseModel that implements logic
    /// </summary>
    public class StimulationSessionsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null when no schedule was given, in which case the week lookup yields nothing and the
        /// count is zero.
        /// </summary>
        private readonly StimulationScheduleResponseModel? stimulationScheduleModel;

        public event PropertyChangedEventHandler? PropertyChanged;

        private string completedSessionsText = "";
        public string CompletedSessionsText
        {
            get => completedSessionsText;
            private set
            {
                if (completedSessionsText != value)
                {
                    completedSessionsText = value;
                    OnPropertyChanged();
                }
            }
        }

        public int CompletedSessionsCount { get; private set; }

        public StimulationSessionsViewModel()
        {
            // Without a schedule, the text is formatted with an empty argument, the count stays 0
            // and no event is raised.
            completedSessionsText = string.Format(Lang.Profile_CompletedStimulationSessions, "");
        }

        public StimulationSessionsViewModel(StimulationScheduleResponseModel? stimulationScheduleModel)
        {
            this.stimulationScheduleModel = stimulationScheduleModel;
            // MinValue to MaxValue lets every week pass the range filter.
            CalculateCompletedSessions(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
        }

        /// <summary>
        /// Update the range filter for completed sessions
        /// </summary>
        public void SetRange(DateTime startDate, DateTime endDate)
        {
            // DateTime converts implicitly to DateTimeOffset here, and the new range replaces the
            // previous one.
            CalculateCompletedSessions(startDate, endDate);
        }

        private void CalculateCompletedSessions(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            // Status must equal "completed" exactly, using a case-sensitive ordinal string
            // comparison.
            var sessions = from b in
                               (from period
                                    in GetWeeksInRange(startDate, endDate)
                                from session
                                    in period.Sessions
                                select new { week=period, session })
                           where b.session.Status == "completed"
                           select b.session;

            CompletedSessionsCount = sessions.Count();
            // The query is lazy, so each Count() enumerates the schedule again.
            CompletedSessionsText = string.Format(Lang.Profile_CompletedStimulationSessions, sessions.Count());
        }

        private IEnumerable<StimulationScheduleWeekModel> GetWeeksInRange(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            if (stimulationScheduleModel is null)
                return new List<StimulationScheduleWeekModel>();

            // A week counts only if both its start and end fall inside the inclusive range; for
            // example, a range of Jan 3 to Jan 31 excludes a week of Jan 1 to Jan 7.
            return from b
                    in (from period in stimulationScheduleModel.Periods
                        from week in period.Weeks
                        select new { period, week })
                   where b.week.LocalWeekStartDate >= startDate && b.week.LocalWeekEndDate <= endDate
                   select b.week;
        }

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName fills propertyName with the calling property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
