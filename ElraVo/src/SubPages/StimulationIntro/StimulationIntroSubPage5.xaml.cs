/*
 * Sets up the toolbar, safe area and title for a stimulation intro step, then on the next button
 * asks the parent container to slide in the following step.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.Views;

namespace ElraVo.SubPages.StimulationIntro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationIntroSubPage5 : BaseSubPage
	{
        #region -   Constructors   -
        public StimulationIntroSubPage5()
        {
            InitializeComponent();

            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = true;
            UseBottomSafeAreaiOS  = true;

            Title                 = Localization.Lang.StimulationIntro_4;
        }
        #endregion

        #region -   Event Handlers   -
        void NextButton_Clicked (object sender, EventArgs e) 
        {
            // Does nothing when no parent container is set, and each tap presents a new page
            // instance.
            ParentContainer?.PresentSubPage(new StimulationIntroSubPage6(), SubPageTransition.SlideHorizontal);
        }
        #endregion
    }
}
