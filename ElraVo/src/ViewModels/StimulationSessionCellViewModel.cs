/*
 * Supplies the text for a stimulation session cell. While the headset is stimulating, the title
 * shows the time left and the date reads as now; otherwise they show a fixed title and the day
 * name of the earliest stimulation. The constructor hooks the current session's timer so each tick
 * announces a new title, and Dispose removes that handler.
 */
using ElraVo.Localization;
using ElraVo.Utils;
using System;
using System.ComponentModel;

namespace ElraVo.ViewModels
{
    public class StimulationSessionCellViewModel : BaseProgramOverviewViewModel, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string TitleFormatted
        {
            get
            {
                return App.AppManager.Headset.IsStimulating ? GetStimulationProgress() : Lang.StimulationSessionCell_Title;
            }
        }

        public string DateDisplayed
        {
            get
            {
                return App.AppManager.Headset.IsStimulating ? Lang.ProgramOverviewSessionViewModel_Now : LocalEarliestStimulation.GetNameOfTheDay();
            }
        }

        public bool IsToday
        {
            get
            {
                // Past dates also count, since the check is less-than-or-equal against today's
                // date.
                return LocalEarliestStimulation.Date <= DateTimeOffset.Now.Date;
            }
        }

        private DateTimeOffset LocalEarliestStimulation { get; }

        public StimulationSessionCellViewModel(DateTimeOffset localEarliestStimulation)
        {
            LocalEarliestStimulation = localEarliestStimulation;

            // With no session at construction, no handler is attached and ticks never refresh the
            // title.
            if (App.AppManager.CurrentStimulationSession != null)
            {
                App.AppManager.CurrentStimulationSession.StimulationTimer.Elapsed += StimulationTimer_Elapsed;
            }
        }

        private void StimulationTimer_Elapsed(object sender, EventArgs e)
        {
            // Only the title is announced; DateDisplayed is not re-read on ticks.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleFormatted)));
        }

        private string GetStimulationProgress()
        {
            // The title is empty while stimulating without a session.
            if (App.AppManager.CurrentStimulationSession == null) return "";

            // For example, 90 seconds left becomes a TimeSpan of 1 minute 30 seconds before
            // formatting.
            var timeleft = TimeSpan.FromSeconds(App.AppManager.CurrentStimulationSession.SecondsLeft);
            return Lang.MainMenu_StimulationTimeLeft + " " + timeleft.ToFormattedString();
        }

        public void Dispose()
        {
            if (App.AppManager.CurrentStimulationSession != null)
            {
                App.AppManager.CurrentStimulationSession.StimulationTimer.Elapsed -= StimulationTimer_Elapsed;
            }
        }
    }
}
