/*
 * Shows an invitation sub-page with accept and deny buttons and two collapsible sections. When a
 * section expands, the page scrolls down by the section's target height over the same duration.
 * Deny records the response and slides in a denied page. Accept first sets the status on the
 * server, records it, then slides in an accepted page; an API error instead shows an alert and
 * dismisses the current sub-page. A link in the data-usage section opens the privacy page behind
 * an exit warning.
 */
using System;
using ElraVo.Api;
using ElraVo.Utils;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Flownauts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlownautsInvitationSubPage : BaseSubPage
    {
        
        public FlownautsInvitationSubPage()
        {
            InitializeComponent();
            Title = Localization.Lang.FlownautsPage_Title;
            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = false;
            AllowNativeBackButton = false;
            
            ImplyItem.Expanding += CollapsibleItem_Expanding;
            DataUsageItem.Expanding += CollapsibleItem_Expanding;
            
            DataUsageItem.Body2Clicked += PrivacyPolicyInfo_Clicked;
        }

        private void CollapsibleItem_Expanding(Element obj, double targetHeight, uint animationTime)
        {
            // The scroll start is captured once, so Y runs from start to start plus targetHeight
            // with X held; for example, a start of 200 and a height of 150 gives 200 to 350 in 16
            // ms steps.
            var scrollStartX = ScrollView.ScrollX;
            var scrollStartY = ScrollView.ScrollY;
            var animation = new Animation(scrollY => ScrollView.ScrollToAsync(scrollStartX, scrollY, false),
                scrollStartY, scrollStartY + targetHeight);
            animation.Commit(this, "CollapsibleItemAnimation", 16, animationTime, Easing.SinOut);
        }

        private async void DenyButton_Clicked(object sender, EventArgs e)
        {
            App.AppManager.TrackingManager.TrackFlownautsInvitationResponse(false);
            if (ParentContainer == null) return;
            // This is captured before presenting, so the removal below targets the page shown at
            // click time, not the new one.
            var currentSubPage = ParentContainer.CurrentSubPage;
            await ParentContainer.PresentSubPage(
                new FlownautsDeniedSubPage(),
                SubPageTransition.SlideHorizontal);
            // ParentContainer is checked again because it may change during the await.
            if (currentSubPage != null) ParentContainer?.RemoveSubPage(currentSubPage);
        }

        private async void AcceptButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The server call comes first; if it throws, tracking and navigation are skipped.
                await App.AppManager.MainApiClient.SetFlownautsStatus(true);
                App.AppManager.TrackingManager.TrackFlownautsInvitationResponse(true);
                if (ParentContainer == null) return;
                var currentSubPage = ParentContainer.CurrentSubPage;
                await ParentContainer.PresentSubPage(
                    new FlownautsAcceptedSubPage(),
                    SubPageTransition.SlideHorizontal);
                if (currentSubPage != null) ParentContainer?.RemoveSubPage(currentSubPage);
            }
            catch (ApiClientException ex)
            {
                await Alert.ShowFromException(ex);
                if (ParentContainer != null) await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
            }
        }
        
        private void PrivacyPolicyInfo_Clicked(Element obj)
        {
            // The URL is the API base, the privacy path and the language code joined with no added
            // separator.
            ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(App.AppManager.ApiUrlBase + "app/sign_up/privacy/" + App.AppManager.Language), false, true);
        }
    }
}
