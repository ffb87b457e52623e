/*
 * A sub-page that shows whether the user is a Flownauts member by toggling between a connected and
 * a not-connected panel. On appearing it first shows the cached membership answer, then refreshes
 * it when the response loader calls back. Expanding collapsible items scroll the page along with
 * their growth. The leave button turns membership off on the server and closes the page, while
 * learn more swaps this page for the intro page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Utils;
using ElraVo.Views;

namespace ElraVo.SubPages.Flownauts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlownautsStatusSubPage : BaseSubPage
    {
        public FlownautsStatusSubPage()
        {
            InitializeComponent();

            Title = Lang.FlownautsPage_Title;
            
            AllowNativeBackButton = true;
            ShowToolbarBackButton = true;
            AllowNativeBackButton = true;
            ShowToolbarMenuButton = false;

            ImplyItem.Expanding += CollapsibleItem_Expanding;
            DataUsageItem.Expanding += CollapsibleItem_Expanding;
            DataUsageItem.Body2Clicked += PrivacyPolicyInfo_Clicked;
        }

        public override async void OnAppearing()
        {
            // The cached answer fills the panels at once; a missing response or a null Accepted
            // counts as not a member.
            var cachedResponse = await App.AppManager.UserManager.FlownautsResponseCacher.LoadCachedResponse();
            RefreshUi(cachedResponse?.Accepted ?? false);

            // The callback later overwrites the cached state with the loaded response.
            App.AppManager.UserManager.FlownautsResponseCacher.LoadResponse(Flownauts_ResponseLoaded);
        }

        private void Flownauts_ResponseLoaded(FlownautsResponseModel response, bool? isUpdated)
        {
            RefreshUi(response?.Accepted ?? false);
        }

        private void RefreshUi(bool isFlownautsMember)
        {
            // Exactly one of the two panels is visible at any time.
            ConnectedUi.IsVisible = isFlownautsMember;
            NotConnectedUi.IsVisible = !isFlownautsMember;
        }

        private void CollapsibleItem_Expanding(Element obj, double targetHeight, uint animationTime)
        {
            var scrollStartX = ScrollView.ScrollX;
            var scrollStartY = ScrollView.ScrollY;
            // The animation scrolls from the current offset down by the item's growth, for example
            // from 200 to 350 when targetHeight is 150.
            var animation = new Animation(
                scrollY =>
                    {
                        ScrollView.ScrollToAsync(scrollStartX, scrollY,false);
                    }, 
                scrollStartY,
                scrollStartY + targetHeight);
            // The animation ticks every 16 ms and runs for twice the expansion time.
            animation.Commit(this, "CollapsibleItemAnimation", 16, animationTime*2, Easing.SinOut);
        }

        private void PrivacyPolicyInfo_Clicked(Element obj)
        {
            ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(App.AppManager.ApiUrlBase + "app/sign_up/privacy/" + App.AppManager.Language), false, true);
        }

        private async void LeaveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await App.AppManager.MainApiClient.SetFlownautsStatus(false);
                App.AppManager.TrackingManager.TrackFlownautsInvitationResponse(false);
            }
            catch (ApiClientException ex)
            {
                await Alert.ShowFromException(ex);
            }

            // The page closes even after a failed call, once the alert has been awaited.
            ParentContainer?.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }

        private async void LearnMoreButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null) return;
            // The current page is captured before presenting, so the intro page replaces it rather
            // than stacking on top.
            var oldSubPage = ParentContainer.CurrentSubPage;
            await ParentContainer.PresentSubPage(new FlownautsIntroSubPage(), SubPageTransition.SlideHorizontal);
            if (oldSubPage != null)
                ParentContainer?.RemoveSubPage(oldSubPage);
        }
    }
}
