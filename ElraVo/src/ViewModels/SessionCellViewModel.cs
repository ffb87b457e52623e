/*
 * Wraps one treatment program item as a session cell. Its display strings are computed once in the
 * constructor, and the remaining properties read straight through to the item. Whether the item is
 * completed decides which date and status fields get filled.
 */
using System.Globalization;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Utils;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    public class SessionCellViewModel : BaseProgramOverviewViewModel
    {
        #region Overridden properties

        /// <summary>
        /// An item with AlwaysEnabled set to true is never grayed out; otherwise, including when
        /// ProgramItem is null, the base flag decides. The setter still writes to base, so the
        /// stored flag and the reported one can differ.
        /// </summary>
        public override bool IsGrayedOut
        {
            get
            {
                return ProgramItem?.AlwaysEnabled != true && base.IsGrayedOut;
            }

            set
            {
                base.IsGrayedOut = value;
            }
        }

        /// <summary>
        /// Get-only, so it can be assigned only in the constructor, and it must be set before any
        /// property that reads it.
        /// </summary>
        public override TreatmentProgramItemModel ProgramItem { get; }

        #endregion

        #region Properties

        public string TitleFormatted => ProgramItem?.Title ?? "";

        public string DescriptionFormatted => ProgramItem?.Description;

        public bool HasDescriptionFormatted => !string.IsNullOrEmpty(DescriptionFormatted);

        public string DurationFormatted { get; }

        public string CompletedDateFormatted { get; }

        public string CompletedDatetimeFormatted { get; }

        public string StatusFormatted { get; }

        public string BackgroundImageUrl => ProgramItem.BackgroundImageUrl;

        public string ScheduledDateFormatted { get; }


		public string DurationHintFormatted => ProgramItem.DurationHint;

		/// <summary>
		/// Returns 30 when DurationHintFormatted.HasValue() is true, otherwise 0.
		/// </summary>
		public int DurationHintHeight => DurationHintFormatted.HasValue() ? 30 : 0;


		public string Color
        {
            // A stored color is used as hex by prefixing '#', so "A1B2C3" becomes "#A1B2C3".
            // Without a stored color, the FlowTealLightColor application resource is converted
            // with ToHexString(true).
            get => ProgramItem.Color != null ? $"#{ProgramItem.Color}" : ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["FlowTealLightColor"]).ToHexString(true) ?? "";
        }

        public bool IsCompleted => ProgramItem.IsCompleted;

        /// <summary>
        /// Completed items show their completion day; other items show the scheduled day name or
        /// the today text.
        /// </summary>
        public string DateDisplayed => IsCompleted ? CompletedDateFormatted : ScheduledDateFormatted;

        /// <summary>
        /// An icon name maps to an embedded SVG named session_icon_{Icon}.svg; an item with no icon
        /// gives a null image source.
        /// </summary>
        public ImageSource ChatSessionIcon => ProgramItem.Icon != null ? $"resource://ElraVo.Resources.session_icon_{ProgramItem.Icon}.svg" : null;
        public bool HasCloseButton => ProgramItem.IsDismissible;
        #endregion

        #region Constructors

        /// <summary>
        /// Every formatted string starts as "", so a branch below that skips one still leaves an
        /// empty value instead of null.
        /// </summary>
        public SessionCellViewModel(TreatmentProgramItemModel programItem)
        {
            DurationFormatted = "";
            CompletedDateFormatted = "";
            CompletedDatetimeFormatted = "";
            StatusFormatted = "";
            ScheduledDateFormatted = "";

            // Assigned before the checks below, because IsCompleted and every other read goes
            // through ProgramItem.
            ProgramItem = programItem;

            // Duration
            if (ProgramItem.Duration > 0)
            {
                // Only a positive Duration gets text; zero or a negative value leaves "".
                DurationFormatted = string.Format(Lang.ProgramOverviewSessionViewModel_ProgramSessionDuration, ProgramItem.Duration.ToString());
            }

            // Statuses
            if (IsCompleted)
            {
                // "d MMMM" gives the day and the full month name, for example "5 March"; a missing
                // UserSession gives "".
                CompletedDateFormatted = ProgramItem.UserSession?.DateStoppedLocal.ToString("d MMMM") ?? "";
                // Adds the current culture's short time pattern, so with "HH:mm" a session stopped
                // at 14:30 on 5 March becomes "5 March 14:30".
                CompletedDatetimeFormatted = ProgramItem.UserSession?.DateStoppedLocal.ToString("d MMMM " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern) ?? "";
                DurationFormatted = string.Empty;
                // Completed items show no duration, and their status is the localized completed-on
                // prefix followed by the date and time text above.
                StatusFormatted = Lang.ProgramOverviewSessionViewModel_ProgramOverviewSessionViewModel_Completed_on + CompletedDatetimeFormatted;
            }
            else
            {
                // A scheduled date is turned into a day name by GetNameOfTheDay; no scheduled date
                // means the today text.
                ScheduledDateFormatted = ProgramItem.LocalDateScheduled.HasValue ? ProgramItem.LocalDateScheduled.Value.GetNameOfTheDay() : Lang.ProgramOverviewSessionViewModel_Today;
            }

        }
        #endregion
    }
}
