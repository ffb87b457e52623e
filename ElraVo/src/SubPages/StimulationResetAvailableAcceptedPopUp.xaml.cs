/*
 * Shows a dimmed popup that hides the toolbar buttons and blocks the native back button, and
 * closes with a vertical slide. The OK button also reports to the popups manager that this popup
 * is no longer presenting.
 */
using System;
using ElraVo.Managers;
using ElraVo.Views;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationResetAvailableAcceptedPopup
    {
        /// <summary>
        /// Set before any dismissal, so the popup is only dismissed once per close.
        /// </summary>
        private bool isDisappearing;

        public StimulationResetAvailableAcceptedPopup()
        {
            InitializeComponent();
            AllowNativeBackButton = false;
            ShowToolbarMenuButton = false;
            DimBackground = true;
            ShowToolbarStimulationButton = false;
        }

        public override void OnDisappearing()
        {
            if (isDisappearing)
            {
                return;
            }

            isDisappearing = true;
            base.OnDisappearing();
            Dismiss(SubPageTransition.SlideVertical);
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            // Set first so that a later OnDisappearing call returns early instead of dismissing
            // again.
            isDisappearing = true;
            Dismiss(SubPageTransition.SlideVertical);
            App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.StimulationResetAvailable);
        }
    }
}
