using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetAccountSubPage : BaseSubPage
    {
        /// <summary>
        /// Holds the last response shown; every Show* method and the owner check read it, so it
        /// must be set before they run.
        /// </summary>
        private ElraVo.Api.V2.MainLicenseResponseModel mainLicense = null;
        private const int TOAST_DELAY = 500; // This is to make sure that all modal pages have finished closing before the toast shows.

        public HeadsetAccountSubPage()
        {
            InitializeComponent();

            Title = Lang.Settings_HeadsetAccountHeader;
            ShowToolbarBackButton = true;
        }

        public override void OnAppearing()
        {
            ReloadLicense();
        }

        void ReloadLicense()
        {
            App.AppManager.UserManager.MainLicenseResponseCacher.LoadResponse(CachedLicenseLoaded, LicenseLoaded, LicenseLoadError);
        }
        /// <summary>
        /// Draws the cached response at once, so the page has content before the network reply
        /// arrives.
        /// </summary>
        void CachedLicenseLoaded(MainLicenseResponseModel responseModel)
        {
            RefreshLicenseUi(responseModel);
        }
        /// <summary>
        /// Runs after the network load. A response with no license key replaces this page with the
        /// inactive page instead of refreshing it.
        /// </summary>
        async void LicenseLoaded(MainLicenseResponseModel responseModel, bool? isUpdated)
        {
            if (responseModel.License?.Key == null)
            {
                if (ParentContainer == null) return;
                await ParentContainer.PresentSubPage(new InactiveHeadsetAccountSubPage(), SubPageTransition.None);
                // The inactive page is presented first and this page is removed only afterwards,
                // so the container is never left with no page on screen.
                ParentContainer.RemoveSubPage(this);
                return;
            }

            // Only an explicit false skips the refresh; a null isUpdated still redraws the page.
            if (isUpdated == false)
            {
                // We don't need to process the data again if it's the same data that we loaded earlier
                return;
            }

            RefreshLicenseUi(responseModel);
        }
        /// <summary>
        /// On a load error the alert is awaited before the page is dismissed, so the user sees the
        /// error before the page slides away.
        /// </summary>
        async void LicenseLoadError(ApiClientException exception)
        {
            await Alert.ShowFromException(exception);
            await Dismiss(SubPageTransition.SlideHorizontal);
        }
        void RefreshLicenseUi(MainLicenseResponseModel responseModel)
        {
            // The response has to be stored before the Show* calls, because each of them and
            // IsLicenseOwner read the field rather than the argument.
            this.mainLicense = responseModel;
            ShowActivationCode();
            ShowPlan();
            ShowMembers();
            ShowOrderPadsFrame();
        }
        void ShowActivationCode()
        {
            ActivationCodeFrame.IsVisible = IsLicenseOwner();
            if (!IsLicenseOwner()) return;

            ActivationCodeLabel.Text = mainLicense?.License?.Key?.ToUpper();
        }
        void ShowPlan()
        {
            PlanFrame.IsVisible = IsLicenseOwner();
            if (!IsLicenseOwner()) return;

            // Only the first plan error is checked. A failed payment shows the paused banner and
            // greys out the plan text.
            if (mainLicense?.License?.Plan?.Errors?.FirstOrDefault()?.Code == "payment-failed")
            {
                SubscriptionPausedFrame.IsVisible = true;
                PlanLabel.TextColor = (Color)Application.Current.Resources["TwilightGreyColor"];
            }
            else
            {
                SubscriptionPausedFrame.IsVisible = false;
                PlanLabel.TextColor = (Color)Application.Current.Resources["FlowDefaultDarkTextColor"];
            }

            // A plan managed by someone else takes priority over the subscription branch and hides
            // the payment-method link.
            if (mainLicense?.License?.Plan?.ManagedByOther == true)
            {
                var managedBy = mainLicense?.License?.Plan?.ManagedBy ?? "";
                PlanLabel.Text = string.Format(Lang.HeadsetAccountPage_RentalPlanManagedByOther, managedBy);
                ManagePaymentMethodLabel.IsVisible = false;
            }
            else if (mainLicense?.License?.Plan?.IsSubscription == true)
            {
                var name = mainLicense.License?.Plan?.Name ?? "";
                // A missing Next gives an empty string, so the charge text still formats. For
                // example, 12.5 is shown as "12.50".
                var amount = mainLicense.License?.Plan?.Payment?.Next?.Amount.ToString("0.00") ?? "";
                var currency = mainLicense.License?.Plan?.Payment?.Next?.Currency ?? "";
                var dueDate = mainLicense.License?.Plan?.Payment?.Next?.LocalDateTime.ToString("MMM d") ?? "";
                PlanLabel.Text = name + Environment.NewLine + string.Format(Lang.HeadsetAccountPage_RentalPlanCharge, amount, currency, dueDate);
                ManagePaymentMethodLabel.IsVisible = true;
            }
            else
            {
                var name = mainLicense?.License?.Plan?.Name ?? "";
                var dueDate = mainLicense?.License?.Plan?.Payment?.Next?.LocalDateTime.ToString("d MMM yyyy") ?? "";
                PlanLabel.Text = name;
                // The date line is added only when a next payment date exists; otherwise just the
                // plan name is shown.
                if (dueDate.HasValue()) PlanLabel.Text += Environment.NewLine + dueDate;
                ManagePaymentMethodLabel.IsVisible = false;
            }

            ManagePaymentMethodLabel.Text = mainLicense?.License?.Plan?.HasOtherPlans == true
                ? Lang.HeadsetAccountPage_ManageMultiplePaymentMethods
                : Lang.HeadsetAccountPage_ManageOnePaymentMethod;
        }
        void ShowMembers()
        {
            var memberModels = new List<LicenseMemberViewModel>();
            foreach (var memberModel in mainLicense?.Seats?.Members
                ?? new List<SeatMemberModel>()
            )
            {
                // Members for which AttemptCreate returns null are left out of the list.
                var viewModel = LicenseMemberViewModel.AttemptCreate(memberModel);
                if (viewModel == null) continue;
                viewModel.ResendInvite += LicenseMember_ResendInvite;
                viewModel.RemoveMember += LicenseMember_RemoveMember;
                
                memberModels.Add(viewModel);
            }

            // A negative count means there are more members than seats. It shows the
            // too-many-members frame and no add row.
            var numAvailableSeats = mainLicense?.Seats?.NumAvailable ?? 0;
            // The add-seats row is shown only to the owner and only when free seats remain. It is
            // the last row, so it keeps its divider.
            if (IsLicenseOwner() && numAvailableSeats > 0)
            {
                var itemModel = new LicenseMemberViewModel()
                {
                    Title = string.Format(Lang.HeadsetAccountPage_SeatsAvailable, numAvailableSeats),
                    Description = Lang.HeadsetAccountPage_AddMembers,
                    Icon = "resource://ElraVo.Resources.circle_with_add_icon.svg"
                };
                itemModel.ItemTapped += AvailableItems_Tapped;
                memberModels.Add(itemModel);
            }
            else
            {
                // With no add row, the last member row is the end of the list and hides its
                // divider.
                var lastModel = memberModels.LastOrDefault();
                if (lastModel != null) lastModel.IsDividerVisible = false;
            }
            TooManyMembersFrame.IsVisible = IsLicenseOwner() && numAvailableSeats < 0;
            AddMemberButton.IsVisible = IsLicenseOwner() && numAvailableSeats > 0;

            BindableLayout.SetItemsSource(MembersList, memberModels);
        }
        void ShowOrderPadsFrame()
        {
            // The order-pads frame shows for owners whose plan is explicitly not a subscription,
            // and always for non-owners. An owner whose IsSubscription is null does not see it.
            OrderPadsFrame.IsVisible = mainLicense?.License?.Plan?.IsSubscription == false || !IsLicenseOwner();
        }

        /// <summary>
        /// The owner view applies only when the caller's own seat has type "owner". It is false
        /// when nothing has loaded.
        /// </summary>
        bool IsLicenseOwner()
        {
            return
                mainLicense?.Seats?.Members?.Any(
                    (member) => member?.IsCaller == true && member?.Type == "owner"
                ) ?? false;
        }
        /// <summary>
        /// Returns the email of the first owner seat, whether or not the caller is the owner; it is
        /// empty when there is none.
        /// </summary>
        string GetLicenseOwnerEmail()
        {
            return mainLicense?.Seats?.Members?.FirstOrDefault((member) => member?.Type == "owner")?.Email ?? "";
        }

        private async void ManagePaymentMethodLabel_Tapped(object sender, EventArgs e)
        {
            if (ParentContainer == null) return;

            var url = mainLicense?.License?.Plan?.ShopLink;
            if (url.HasValue() == false) return;

            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
        }
        private async void LicenseMember_ResendInvite(SeatMemberModel member)
        {
            try
            {
                var email = member.Email?.Trim() ?? "";
                await App.AppManager.MainApiClient.InviteLicenseMember(email);
                ShowToast(Lang.HeadsetAccountPage_InviteSentToast);
                // Reloads the license so a member's changed invite state shows without leaving the
                // page.
                ReloadLicense();
            }
            catch (ApiClientException exception)
            {
                await Alert.ShowFromException(exception);
            }
        }
        private void LicenseMember_RemoveMember(SeatMemberModel member)
        {
            var subPage = new RemoveHeadsetAccountMemberSubPage(member, GetLicenseOwnerEmail());
            subPage.MemberRemoved += delegate
            {
                // The delay lets the removal page finish closing before the toast shows.
                ShowToast(Lang.HeadsetAccountPage_MemberRemovedToast, TOAST_DELAY);
                ReloadLicense();
            };
            ParentContainer?.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
        }
        private void AvailableItems_Tapped()
        {
            // The add-seats row reuses the add-member button handler, so both open the same invite
            // page.
            AddMemberButton_Clicked(this, EventArgs.Empty);
        }
        private void AddMemberButton_Clicked(object sender, EventArgs e)
        {
            var subPage = new AddHeadsetAccountMemberSubPage();
            subPage.InviteSent += delegate
            {
                ShowToast(Lang.HeadsetAccountPage_InviteSentToast, TOAST_DELAY);
                ReloadLicense();
            };
            ParentContainer?.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
        }
        /// <summary>
        /// Callers don't await this method. The container is checked after the delay, because the
        /// page may have gone by then.
        /// </summary>
        async Task ShowToast(string message, int delay = 0)
        {
            await Task.Delay(delay);
            if (ParentContainer == null) return;

            await ParentContainer.ShowToast(new ToastView { Text = message }, 3000);
        }
        private async void OrderPadsLabel_Tapped(object sender, EventArgs e)
        {
            if (ParentContainer == null) return;

            var url = Lang.WebsitePadsUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_HeadsetAccountPage";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
        }
    }
}
