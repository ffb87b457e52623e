/*
 * Shows a help page with a dark toolbar and four localized severity bullet points, and closes
 * itself with a vertical slide. The close button and disappearance both lead to Dismiss, and a
 * shared flag keeps that from happening twice. The helplines link opens a localized URL behind an
 * exit warning.
 */
using ElraVo.Localization;
using ElraVo.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Madrs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsHelpPopup : BaseSubPage
    {
        /// <summary>
        /// Once set, later OnDisappearing calls do nothing, so base handling and dismissal run at
        /// most once.
        /// </summary>
        private bool isDisappearing;

        public MadrsHelpPopup()
        {
            InitializeComponent();

            AllowNativeBackButton = true;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            UseLightToolbarButtons = true;
            ToolbarColor = (Color)Application.Current.Resources["MadrsScreenDarkestColor"];
            ToolbarTextStyle = (Style)Application.Current.Resources["ToolbarTitleLabelLight"];

            SeverityBullets.Elements = new System.Collections.Generic.List<string>()
            {
                Lang.MadrsHelpPopUp_Answer_2_Point_1,
                Lang.MadrsHelpPopUp_Answer_2_Point_2,
                Lang.MadrsHelpPopUp_Answer_2_Point_3,
                Lang.MadrsHelpPopUp_Answer_2_Point_4
            };
            SeverityBullets.TextStyle = "TextLabelDark";
        }

        public override void OnDisappearing()
        {
            // Guards against re-entry if Dismiss itself causes another disappearance.
            if (!isDisappearing)
            {
                isDisappearing = true;
                base.OnDisappearing();
                Dismiss(Views.SubPageTransition.SlideVertical);
            }
        }

        private async void HelplinesLabel_Tapped(object sender, System.EventArgs e)
        {
            // The browser call is passed as a delegate, so ExitWarning decides whether it runs.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Lang.HelplinesUrl), false, true);
        }

        private void CloseButton_Tapped(object sender, System.EventArgs e)
        {
            // Set before dismissing, so any disappearance this causes skips base.OnDisappearing
            // and a second Dismiss.
            isDisappearing = true;
            Dismiss(Views.SubPageTransition.SlideVertical);
        }
    }
}
