/*
 * Maps one scheduled stimulation session to the images, opacity and icon size that a schedule cell
 * shows, and exposes a start command. These fields are set once in the constructor, from the
 * session's Status string.
 */
using System.Windows.Input;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    public class StimulationScheduleSessionViewModel
    {
        private readonly StimulationScheduleSessionModel model;

        /// <summary>
        /// A null model hides the cell, and all fields then keep their defaults.
        /// </summary>
        public bool IsVisible => model != null;

        public string BackgroundImageUrl { get; private set; } = "";

        public double BackgroundImageOpacity { get; private set; } = 1;

        public string IconUrl { get; private set; } = "";

        /// <summary>
        /// Stays 0 for a null model or an unrecognized status.
        /// </summary>
        public int IconSize { get; private set; }

        #region Commands

        /// <summary>
        /// The model is stored before SetupFields runs, because that method reads it.
        /// </summary>
        public StimulationScheduleSessionViewModel(StimulationScheduleSessionModel model)
        {
            this.model = model;
            StartStimulationCommand = new Command(OnStartStimulationCommand);
            SetupFields();
        }

        public ICommand StartStimulationCommand { get; }

        void SetupFields()
        {
            if (model == null) return;
            // Only the four listed statuses set fields; any other value keeps empty URLs, opacity
            // 1 and size 0.
            switch (model.Status)
            {
                case "completed":
                {
                    BackgroundImageUrl = "resource://ElraVo.Resources.stimulation_schedule_done_background.svg";
                    IconUrl = "resource://ElraVo.Resources.stimulation_schedule_done_icon.svg";
                    IconSize = 15;
                    break;
                }
                case "missed":
                {
                    BackgroundImageUrl = "resource://ElraVo.Resources.stimulation_schedule_missed_background.svg";
                    IconUrl = "resource://ElraVo.Resources.stimulation_schedule_missed_icon.svg";
                    IconSize = 15;
                    break;
                }
                case "waiting-today":
                {
                    BackgroundImageUrl = "resource://ElraVo.Resources.stimulation_schedule_today_background.svg";
                    IconUrl = "resource://ElraVo.Resources.play_rounded_white.svg";
                    IconSize = 20;
                    break;
                }
                case "waiting":
                {
                    BackgroundImageUrl = "resource://ElraVo.Resources.stimulation_schedule_done_background.svg";
                    // Reuses the completed background dimmed to 0.3 opacity, with a padlock icon.
                    BackgroundImageOpacity = 0.3f;
                    IconUrl = "resource://ElraVo.Resources.padlock.svg";
                    IconSize = 20;
                    break;
                }
            }
        }

        void OnStartStimulationCommand()
        {
            // Acts only for a "waiting-today" session while the headset is not stimulating. The
            // property pattern is false for a null model, so a hidden cell's command does nothing.
            if (model is {Status: "waiting-today"} && !App.AppManager.Headset.IsStimulating)
            {
                App.AppManager.NotifyStimulationButtonClicked();
            }
        }

        #endregion
    }
}
