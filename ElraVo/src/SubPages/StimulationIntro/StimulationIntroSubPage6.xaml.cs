/*
 * Last page of the stimulation intro, set up like the other intro pages. Its done button asks the
 * parent container to dismiss pages of the four listed intro types in one call, with a horizontal
 * slide, so the user leaves the intro in a single step.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.Views;

namespace ElraVo.SubPages.StimulationIntro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationIntroSubPage6 : BaseSubPage
	{
        #region -   Constructors   -
        /// <summary>
        /// Toolbar, safe area and title match StimulationIntroSubPage2, so every intro page looks
        /// alike.
        /// </summary>
        public StimulationIntroSubPage6()
        {
            InitializeComponent();

            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = true;
            UseBottomSafeAreaiOS  = true;

            Title                 = Localization.Lang.StimulationIntro_Toolbar_Title;
        }
        #endregion

        #region -   Event Handlers   -
        async void DoneButton_Clicked (object sender, EventArgs e) 
        {
            // The last intro page closes the whole intro and returns to the page it was opened
            // from.
            if (ParentContainer == null) return;
            // The handler ends only after the dismissal has finished.
            await ParentContainer.DismissPageTypes(new[]
            {
                typeof(StimulationIntroSubPage1), typeof(StimulationIntroSubPage2),
                typeof(StimulationIntroSubPage5), typeof(StimulationIntroSubPage6)
            }, SubPageTransition.SlideHorizontal);
        }
        #endregion
    }
}
