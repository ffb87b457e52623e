/*
 * Popup page with a dimmed background that either opens the helplines address behind an exit
 * warning or closes with a vertical slide, using a flag so dismissal runs only once.
 */
using System;
using ElraVo.Localization;
using ElraVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsGraphHelpPopup : BaseSubPage {
        /// <summary>
        /// Set once dismissal has started, so later OnDisappearing calls do nothing.
        /// </summary>
        bool isDisappearing;

        public MadrsGraphHelpPopup() {
            InitializeComponent();
            AllowNativeBackButton = true;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = true;
            DimBackground = true;
        }

        public override void OnDisappearing() {
            if (!isDisappearing) {
                isDisappearing = true;
                base.OnDisappearing();
                Dismiss(Views.SubPageTransition.SlideVertical);
            }
        }

        async void HelplinesLabel_Tapped(object sender, EventArgs e) {
            await ExitWarning.ExecuteWithExitWarning(() => Utils.BrowserUtils.OpenAsync(Lang.HelplinesUrl), false, true);
        }

        void CloseButton_Tapped(object sender, EventArgs e) {
            // Set before dismissing so a following OnDisappearing skips both its base call and a
            // second Dismiss.
            isDisappearing = true;
            Dismiss(Views.SubPageTransition.SlideVertical);
        }
    }
}
