using System;
using ElraVo.Localization;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// Overview card for the activation phase. Meta.Current of Meta.Total stimulations are done;
    /// once the goal is reached, Meta.FeelingResponse holds how the user said they feel.
    /// </summary>
    public class ActivationProgressViewModel : BaseProgramOverviewViewModel
    {
        private readonly string feeling;

        public override TreatmentProgramItemModel ProgramItem { get; }

        private int Current => ProgramItem.Meta?.Current ?? 0;

        private int Total => ProgramItem.Meta?.Total ?? 0;

        /// <summary>
        /// Share of the goal done, from 0 to 1; e.g. 6 of 15 gives 0.4.
        /// </summary>
        public double Progress => Total > 0 ? Math.Min(1d, (double)Current / Total) : 0;

        public string ProgressNumberText => $"{Current}/{Total}";

        public bool IsGoalReached => Total > 0 && Current >= Total;

        /// <summary>
        /// The questions are asked until a feeling has been answered.
        /// </summary>
        public bool ShallAnswerQuestions => feeling == null;

        public bool IsFeelingBetter => feeling == ActivationFeelingModel.Values.MUCH_BETTER || feeling == ActivationFeelingModel.Values.LITTLE_BETTER;

        /// <summary>
        /// A model colour arrives without '#'; without one the FlowTealLightColor app resource is
        /// used, as for the session cards.
        /// </summary>
        public Color Color => ProgramItem.Color != null ? Color.FromHex(ProgramItem.Color) : (Color)Application.Current.Resources["FlowTealLightColor"];

        public bool HasCloseButton => ProgramItem.IsDismissible;

        public string BodyText => ProgramItem.Description ?? "";

        /// <summary>
        /// The MADRS improvement in per cent, in bold after its label; empty when the score has not
        /// improved.
        /// </summary>
        public FormattedString MadrsImprovementFormattedText { get; } = new FormattedString();

        public ActivationProgressViewModel(TreatmentProgramItemModel model)
        {
            ProgramItem = model;
            ProgramItem.Meta?.FeelingResponse?.TryGetValue(ActivationFeelingModel.VALUE_KEY, out feeling);

            var improvement = ProgramItem.Meta?.MadrsImprovement ?? 0;
            if (improvement > 0)
            {
                MadrsImprovementFormattedText.Spans.Add(new Span { Text = Lang.ActivationProgressFeelingBetter_MadrsImprovement + " " });
                MadrsImprovementFormattedText.Spans.Add(new Span { Text = $"{improvement:0.#} %", FontAttributes = FontAttributes.Bold });
            }
        }
    }
}
