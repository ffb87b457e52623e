/*
 * Shows a confirmation page for taking a member off a headset account plan. If the member is the
 * caller, it declines the owner's invitation instead of calling removal. The constructor picks the
 * wording from the caller flag. The remove button makes the matching API call, raises
 * MemberRemoved and slides the page away. On an API error it shows an alert and closes the page
 * with no transition.
 */
using ElraVo.Api;
using ElraVo.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class RemoveHeadsetAccountMemberSubPage : BaseSubPage
  {
    /// <summary>
    /// Raised only after the API call succeeds, just before the page dismisses itself.
    /// </summary>
    public event Action MemberRemoved;
    private readonly Models.SeatMemberModel member;
    private readonly string ownerEmail;

    public RemoveHeadsetAccountMemberSubPage(Models.SeatMemberModel member, string ownerEmail)
    {
      InitializeComponent();

      this.member = member;
      this.ownerEmail = ownerEmail;

      this.EmailLabel.Text = this.member.Email;
      this.ShowToolbarCloseButton = true;
      this.ShowToolbarMenuButton = false;

      // For the caller, the email is wrapped in the localized "you" format, replacing the plain
      // text set above.
      if (this.member.IsCaller)
      {
        this.TitleLabel.Text = Localization.Lang.RemoveYourselfPage_Title;
        this.DescriptionLabel.Text = Localization.Lang.RemoveYourselfPage_Description;
        this.EmailLabel.Text = string.Format(Localization.Lang.HeadsetAccountPage_PlanMemberYou, this.member.Email);
      }
      else
      {
        this.EmailLabel.Text = this.member.Email;
      }
    }

    private async void RemoveButton_Clicked(object sender, EventArgs e)
    {
      try
      {
        this.RemoveButton.IsActivityIndicatorVisible = true;

        if (this.member.IsCaller)
        {
          // Leaving a plan goes through a declined invitation, so the owner's email identifies the
          // plan.
          await App.AppManager.MainApiClient.RespondToLicenseMemberInvitation(this.ownerEmail, isAccepted: false, isSwitchingPlans: false);
        }
        else
        {
          // A null member email is sent as an empty string.
          await App.AppManager.MainApiClient.RemoveLicenseMember(this.member.Email ?? "");
        }

        this.MemberRemoved?.Invoke();
        this.ParentContainer?.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
      }
      catch (ApiClientException ex)
      {
        this.RemoveButton.IsActivityIndicatorVisible = true;
        await Alert.ShowFromException(ex);
        this.ParentContainer?.DismissCurrentSubPage(SubPageTransition.None);
      }
    }

    private void CancelButton_Clicked(object sender, EventArgs e)
    {
      this.ParentContainer?.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
    }
  }
}
