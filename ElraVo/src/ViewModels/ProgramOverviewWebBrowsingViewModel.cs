/*
 * Overview cell for web browsing whose title, description and date are constant localized texts,
 * read from Lang on every get; the date is always the today text.
 */
using ElraVo.Localization;

namespace ElraVo.ViewModels
{
    public class ProgramOverviewWebBrowsingViewModel : BaseProgramOverviewViewModel
    {

		public string TitleFormatted => Lang.ProgramOverviewWebBrowsing_Title;

		public string DescriptionFormatted => Lang.ProgramOverviewWebBrowsing_Description;
        public string DateDisplayed => Lang.ProgramOverviewSessionViewModel_Today;
        public ProgramOverviewWebBrowsingViewModel()
		{
			
        }
    }
}
