using ElraVo.Localization;
using ElraVo.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    /// <summary>
    /// Tells the user that the invitation to ownerEmail's headset account could not be accepted,
    /// because they already own or belong to a headset account.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetAccountInvitationFailedPopup : BaseSubPage
    {
        private bool isDisappearing;

        public HeadsetAccountInvitationFailedPopup(string ownerEmail, HeadsetInvitationFailureReason reason)
        {
            InitializeComponent();

            AllowNativeBackButton = false;

            ShowToolbarMenuButton = false;

            DimBackground = true;
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;

            var text = reason == HeadsetInvitationFailureReason.UserAlreayOwner
                ? Lang.HeadsetAccountInvitationFailed_Text_Owner
                : Lang.HeadsetAccountInvitationFailed_Text_Member;
            ReasonLabel.Text = string.Format(text, ownerEmail);
        }

        public override void OnDisappearing()
        {
            // Same guard as the sibling popups: Dismiss below can raise OnDisappearing again.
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

            App.AppManager.PopupsManager.IsPopupPresenting(false, Managers.PopupType.HeadsetAccountInvitation);
        }
    }
}
