/*
 * Sets up the toolbar from app resources, keeps the session cell view model it is given, and on
 * button taps asks its parent container to slide in either a help popup or the first question page
 * built from that view model.
 */
using System;
using ElraVo.Localization;
using ElraVo.SubPages;
using ElraVo.ViewModels;
using ElraVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Madrs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsIntroSubPage : BaseSubPage
    {
        /// <summary>
        /// Kept only so the start button can pass it to the first question page.
        /// </summary>
        private readonly SessionCellViewModel madrsCellViewModel;

        public MadrsIntroSubPage(SessionCellViewModel madrsCellViewModel)
        {
            InitializeComponent();

            ShowToolbarBackButton = true;
            ShowToolbarStimulationButton = false;
            UseLightToolbarButtons = true;

            Title = Lang.WeeklyQuestionnaire_title;

            // The cast throws if this resource key does not hold a Color.
            ToolbarColor = ((Color)Application.Current.Resources["MadrsScreenDarkColor"]);
            ToolbarTextStyle = ((Style)Application.Current.Resources["ToolbarTitleLabelLight"]);

            this.madrsCellViewModel = madrsCellViewModel;
        }

        async void HelpButton_Clicked(object sender, EventArgs e)
        {
            // With no parent container there is nowhere to present, so the tap does nothing.
            if (ParentContainer == null)
            {
                return;
            }

            await ParentContainer.PresentSubPage(new MadrsHelpPopup(), SubPageTransition.SlideVertical);
        }

        async void StartButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
            {
                return;
            }

            // Slides horizontally, whereas help slides vertically.
            await ParentContainer.PresentSubPage(MadrsQuestionSubPage.CreateFirstPage(madrsCellViewModel), SubPageTransition.SlideHorizontal);
        }
    }
}
