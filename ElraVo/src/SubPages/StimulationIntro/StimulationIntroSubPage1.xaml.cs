/*
 * First intro sub-page of the stimulation flow; its start button opens the second intro sub-page
 * with a horizontal slide.
 */
using System;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.StimulationIntro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationIntroSubPage1 : BaseSubPage
    {
        public StimulationIntroSubPage1()
        {
            InitializeComponent();

            // This page is reached from an earlier page, so it offers a back button instead of the
            // menu button.
            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = true;

            UseBottomSafeAreaiOS = true;

            // Init page title
            Title = Localization.Lang.StimulationIntro_Toolbar_Title;
        }

        private void StartButton_Clicked(object sender, EventArgs e)
        {
            // When the page has no parent container, the click does nothing.
            ParentContainer?.PresentSubPage(new StimulationIntroSubPage2(), SubPageTransition.SlideHorizontal);
        }

    }
}
