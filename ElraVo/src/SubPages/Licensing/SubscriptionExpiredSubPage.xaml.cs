/*
 * Subscription-expired screen inside a sub-page container, offering three exits: enter an existing
 * code, open the shop, or cancel. The shop and cancel paths share DismissBackToHome, which first
 * removes the underlying headset-preparation pages and then dismisses the current sub-page. The
 * other exits close or remove pages through the same ParentContainer.
 */
namespace ElraVo.SubPages.Licensing
{
    using System;
    using System.Threading.Tasks;
    using ElraVo.Localization;
    using ElraVo.SubPages.Headset;
    using ElraVo.Utils;
    using ElraVo.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionExpiredSubPage : BaseSubPage
    {
        public SubscriptionExpiredSubPage()
        {
            InitializeComponent();

            // Only the back button is shown, so leaving goes through OnBackButton or the buttons
            // below.
            this.ShowToolbarBackButton = true;
            this.ShowToolbarMenuButton = false;
            this.ShowToolbarStimulationButton = false;
        }

        public override bool OnBackButton(bool nativeButton)
        {
            // Removes both headset-preparation page types without a transition, and returns true
            // whether or not a container exists.
            this.ClosePrepareHeadsetPage();
            return true;
        }

        private async void AlreadyHaveCodeButton_Clicked(object sender, EventArgs e)
        {
            var parentContainer = this.ParentContainer;
            if (parentContainer == null)
            {
                return;
            }

            // The activation page is shown before this page is removed, so the container always
            // has a page to show.
            await ActivateHeadsetSubPage.ShowIfNotAlreadyShown(parentContainer);

            parentContainer.RemoveSubPage(this);
        }

        private async void ManageButton_Clicked(object sender, EventArgs e)
        {
            // The shop URL comes from the localized resources, so it can differ by language.
            var url = $"{Lang.WebsiteShopUrl}/?utm_source=flow_app&utm_medium=app&utm_campaign=App_SubscriptionExpiredPage";

            await ExitWarning.ExecuteWithExitWarning(
                () => BrowserUtils.OpenAsync(url), false, true);

            await this.DismissBackToHome();
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await this.DismissBackToHome();
        }

        private async Task DismissBackToHome()
        {
            var parentContainer = this.ParentContainer;
            if (parentContainer == null)
            {
                return;
            }

            // Preparation pages are removed with no transition first, so only the slide of the
            // current page is seen.
            await this.ClosePrepareHeadsetPage();

            await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }

        private async Task ClosePrepareHeadsetPage()
        {
            if (this.ParentContainer == null)
            {
                return;
            }

            var types = new[] { typeof(PrepareHeadsetChatActivitySubPage), typeof(PrepareHeadsetSimpleSubPage) };
            await this.ParentContainer.DismissPageTypes(types, SubPageTransition.None);
        }
    }
}
