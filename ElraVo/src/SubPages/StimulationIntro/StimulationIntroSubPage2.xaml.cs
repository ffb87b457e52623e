/*
 * Second page of the stimulation intro. It sets up the toolbar with a back button and no menu
 * button, uses the iOS bottom safe area and shows the intro title. Its next button pushes page 5
 * onto the parent container with a horizontal slide.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.Views;

namespace ElraVo.SubPages.StimulationIntro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationIntroSubPage2 : BaseSubPage
	{
        #region -   Constructors   -
        public StimulationIntroSubPage2()
        {
            InitializeComponent();

            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = true;
            UseBottomSafeAreaiOS  = true;

            Title                 = Localization.Lang.StimulationIntro_Toolbar_Title;
        }
        #endregion

        #region -   Event Handlers   -
        /// <summary>
        /// With no parent container the tap does nothing.
        /// </summary>
        void NextButton_Clicked (object sender, EventArgs e) 
        {
            // Pages 3 and 4 are not part of this app, so the intro goes on with page 5.
            ParentContainer?.PresentSubPage(new StimulationIntroSubPage5(), SubPageTransition.SlideHorizontal);
        }
        #endregion
    }
}
