/*
 * Shows a dimmed popup with no menu or native back button, and shows the stimulation toolbar
 * button only if the headset is stimulating when the popup is built. The OK button and
 * OnDisappearing both dismiss the popup with a vertical slide and report to the popups manager
 * that it is no longer presenting.
 */
#nullable enable
using ElraVo.Managers;
using ElraVo.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationEnabledPopup : BaseSubPage
    {
        /// <summary>
        /// Once set by either close path, later OnDisappearing calls do nothing.
        /// </summary>
        private bool isDisappearing;

        public StimulationEnabledPopup()
        {
            InitializeComponent();

            BindingContext = this;

            ShowToolbarMenuButton = false;
            AllowNativeBackButton = false;
            DimBackground = true;

            // Read once at construction; it is not refreshed if stimulation later starts or stops.
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        public override void OnDisappearing()
        {
            if (!this.isDisappearing)
            {
                this.isDisappearing = true;

                base.OnDisappearing();

                Dismiss(SubPageTransition.SlideVertical);
                App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.StimulationEnabled);
            }
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            // Set before dismissing, so a later OnDisappearing call skips both base.OnDisappearing
            // and a second dismissal.
            this.isDisappearing = true;

            Dismiss(SubPageTransition.SlideVertical);
            App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.StimulationEnabled);
        }
    }
}
