using System;
using ElraVo.Api;
using ElraVo.Localization;
using ElraVo.Views;
using Xamarin.Forms;

namespace ElraVo.SubPages.Licensing
{
	public partial class HeadsetAccountInvitationPopup : BaseSubPage
	{
		string ownerEmail = "";

		bool isDisappearing;

		public HeadsetAccountInvitationPopup(string ownerEmail)
		{
			InitializeComponent();
			AllowNativeBackButton = false;
			ShowToolbarMenuButton = false;
			DimBackground = true;
			ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
			this.ownerEmail = ownerEmail;

			InvitationSubtitle.Text = String.Format(Lang.HeadsetAccountInvitation_Subtitle, ownerEmail);
		}

		public override void OnDisappearing()
		{
			// OnDisappearing can be reached more than once, so this flag makes dismissal run only
			// once. Handlers that dismiss on their own set it first so this override does not
			// dismiss a second time.
			if (isDisappearing) { return; }
			isDisappearing = true;

			base.OnDisappearing();
			Dismiss(SubPageTransition.SlideVertical);
		}

		async void AcceptInvitation(object sender, EventArgs e)
		{
			try
			{
				AcceptButton.IsActivityIndicatorVisible = true;
				await App.AppManager.MainApiClient.RespondToLicenseMemberInvitation(ownerEmail, true, false);
				SetUpSuccessPopup();
			}
			catch (LicenseInvitationException ex)
			{
				AcceptButton.IsActivityIndicatorVisible = false;

				// Only a "user-not-allowed" error that carries licence metadata turns into a
				// failure screen. Any other invitation error is shown as an alert and then closes
				// the popup.
				if (ex.ErrorCode == "user-not-allowed" && ex.ErrorMeta.License != null)
				{
					if (ex.ErrorMeta.License.ConnectionType == "owner")
					{
						SetUpFailPopup(HeadsetInvitationFailureReason.UserAlreayOwner);
					}
					else if (ex.ErrorMeta.License.ConnectionType == "member")
					{
						SetUpFailPopup(HeadsetInvitationFailureReason.UserAlreayMember);
					}
				}
				else
				{
					await Alert.ShowFromException(ex);
					isDisappearing = true;
					await Dismiss(SubPageTransition.SlideVertical);
					// Tells the popups manager that this invitation popup is no longer showing.
					App.AppManager.PopupsManager.IsPopupPresenting(false, Managers.PopupType.HeadsetAccountInvitation);
				}
				
			}
		}
		async void DeclineInvitation(object sender, EventArgs e)
		{
			try
			{
				DeclineButton.IsActivityIndicatorVisible = true;
				await App.AppManager.MainApiClient.RespondToLicenseMemberInvitation(ownerEmail, false, false);
			}
			catch (ApiClientException ex)
			{
				DeclineButton.IsActivityIndicatorVisible = false;
				await Alert.ShowFromException(ex);
			}
			finally
			{
				// Runs whether or not the decline call failed, so the popup always closes, after
				// any alert has been shown.
				isDisappearing = true;
				await Dismiss(SubPageTransition.SlideVertical);
				App.AppManager.PopupsManager.IsPopupPresenting(false, Managers.PopupType.HeadsetAccountInvitation);
			}
		}

		async void SetUpFailPopup(HeadsetInvitationFailureReason failReason)
		{
			// ParentContainer is read before Dismiss, so the follow-up popup is presented on the
			// same container this popup was shown in.
			var parentContainer = ParentContainer;
			if (parentContainer == null) { return; }

			isDisappearing = true;
			await Dismiss(SubPageTransition.SlideVertical);
			await parentContainer.PresentSubPage(new HeadsetAccountInvitationFailedPopup(ownerEmail, failReason), SubPageTransition.SlideVertical);
		}

		async void SetUpSuccessPopup()
		{
			var parentContainer = ParentContainer;
			if (parentContainer == null) { return; }

			isDisappearing = true;
			await Dismiss(SubPageTransition.SlideVertical);
			await parentContainer.PresentSubPage(new HeadsetAccountInvitationAcceptedPopup(), SubPageTransition.SlideVertical);
		}
	}
}
