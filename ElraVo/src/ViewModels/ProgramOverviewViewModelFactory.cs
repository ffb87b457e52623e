/*
 * Picks the overview cell view model for a program item from the item's Type string.
 */
using System;
using ElraVo.Models;

namespace ElraVo.ViewModels
{
    public class ProgramOverviewViewModelFactory
    {
        public static BaseProgramOverviewViewModel CreateViewModel(TreatmentProgramItemModel model)
        {
            BaseProgramOverviewViewModel viewModel;
            // Ordinal, case-sensitive match: only the exact value "activation-progress" gets
            // ActivationProgressViewModel, and any other Type, including null, falls back to
            // SessionCellViewModel. A null model throws here.
            if (model.Type == "activation-progress")
            {
                viewModel = new ActivationProgressViewModel(model);
            }
            else
            {
                viewModel = new SessionCellViewModel(model);
            }
            return viewModel;
        }

        public ProgramOverviewViewModelFactory()
        {

        }
    }
}
