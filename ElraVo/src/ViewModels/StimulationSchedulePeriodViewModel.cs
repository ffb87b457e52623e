/*
 * Turns a schedule period into two localized sentences built from the period model's weekly
 * limits.
 */
using ElraVo.Localization;
using ElraVo.Models;

namespace ElraVo.ViewModels
{
    public class StimulationSchedulePeriodViewModel : BaseStimulationScheduleViewModel
    {
        private readonly StimulationSchedulePeriodModel model;

        /// <summary>
        /// Format argument 0 is the weekly intensive maximum and argument 1 the number of intensive
        /// weeks; both texts are rebuilt on every read.
        /// </summary>
        public string ActivationText => string.Format(Lang.StimulationSchedule_ActivationText,
            model.MaxNumIntensivePerWeek,
            model.NumIntensiveWeeks);

        public string StrengtheningText => string.Format(Lang.StimulationSchedule_StrengtheningText,
            model.MaxNumMaintenancePerWeek);

        public StimulationSchedulePeriodViewModel(StimulationSchedulePeriodModel model)
        {
            this.model = model;
        }
    }
}
