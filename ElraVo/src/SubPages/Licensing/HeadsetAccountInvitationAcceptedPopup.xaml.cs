/*
 * Shows a dimmed popup that blocks the native back button and slides out vertically when closed,
 * with one flag stopping the two exit paths from dismissing it twice.
 */
using ElraVo.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetAccountInvitationAcceptedPopup : BaseSubPage
    {
        /// <summary>
        /// Set by whichever exit path runs first, so a later OnDisappearing returns early instead
        /// of dismissing again.
        /// </summary>
        private bool isDisappearing;

        public HeadsetAccountInvitationAcceptedPopup()
        {
            InitializeComponent();

            AllowNativeBackButton = false;

            ShowToolbarMenuButton = false;

            DimBackground = true;
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }



        public override void OnDisappearing()
        {
            if (isDisappearing)
                return;

            isDisappearing = true;

            base.OnDisappearing();

            Dismiss(SubPageTransition.SlideVertical);
        }

        private async void ClosePopup(object sender, EventArgs e)
        {
            isDisappearing = true;

            await Dismiss(SubPageTransition.SlideVertical);

            // Reported only after the dismiss animation has finished.
            App.AppManager.PopupsManager.IsPopupPresenting(false, Managers.PopupType.HeadsetAccountInvitation);
        }
    }
}
