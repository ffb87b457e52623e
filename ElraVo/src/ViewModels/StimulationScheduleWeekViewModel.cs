/*
 * Presents one week of the stimulation schedule: a numbered week label, the week's date range, a
 * heading style that marks the current week, and the week's sessions passed through from the
 * model.
 */
using System;
using System.Collections.Generic;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Pages;
using ElraVo.Utils;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    public class StimulationScheduleWeekViewModel : BaseStimulationScheduleViewModel
    {
        private readonly StimulationScheduleWeekModel model;

        /// <summary>
        /// WeekIndex is zero-based, so index 0 is shown as week 1.
        /// </summary>
        public string WeekNumber => string.Format(Lang.StimulationSchedule_Week, model.WeekIndex + 1);

        /// <summary>
        /// The range runs from the start date through six days later, so a start of 3 March covers
        /// 3 to 9 March; a missing start date gives "".
        /// </summary>
        public string WeekStartAndEndDay => model.LocalWeekStartDate == null
            ? ""
            : FormatDate(model.LocalWeekStartDate) + " - " + FormatDate(model.LocalWeekStartDate?.AddDays(6));

        /// <summary>
        /// Both styles are looked up in the application resources on every get.
        /// </summary>
        public Style WeekNumberStyle => IsCurrentWeek
            ? (Style) Application.Current.Resources["BoldBrandonHeading"]
            : (Style) Application.Current.Resources["BrandonHeading"];

        public IList<StimulationScheduleSessionModel> Sessions => model.Sessions;

        public bool IsCurrentWeek { get; }

        public StimulationScheduleWeekViewModel(StimulationScheduleWeekModel model, bool isCurrentWeek)
        {
            this.model = model;
            this.IsCurrentWeek = isCurrentWeek;
        }

        /// <summary>
        /// Formats with "MMM dd" in the current UI culture, then applies FirstCharToUpper; Date
        /// drops the time of day, and null gives "".
        /// </summary>
        private string FormatDate(DateTimeOffset? dateTime)
        {
            return dateTime == null ? "" : dateTime?.Date.ToString("MMM dd", LangUtils.GetCurrentUiCulture())?.FirstCharToUpper();
        }
    }
}
