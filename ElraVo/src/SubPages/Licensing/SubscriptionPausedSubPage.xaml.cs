/*
 * Shows a page whose manage button opens a caller-supplied URL in the browser behind an exit
 * warning and whose cancel button just returns home. Returning home first removes any
 * prepare-headset pages from the parent container, then slides this page away. The back button
 * removes only those prepare-headset pages.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.SubPages.Headset;
using ElraVo.Views;
using ElraVo.Utils;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPausedSubPage : BaseSubPage
    {
        /// <summary>
        /// Opened exactly as passed in.
        /// </summary>
        readonly string fixUrl;

        public SubscriptionPausedSubPage(string fixUrl)
        {
            InitializeComponent();

            this.fixUrl = fixUrl;

            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
        }

        /// <summary>
        /// The close runs without being awaited; this page itself is not dismissed here.
        /// </summary>
        public override bool OnBackButton(bool nativeButton)
        {
            _ = ClosePrepareHeadsetPage();
            return true;
        }

        async void ManageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A UriFormatException from this call skips the dismissal below, leaving the user
                // on this page.
                await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(fixUrl), false, true);
                await DismissBackToHome();
            }
            catch (UriFormatException ex)
            {
                App.AppManager.TrackingManager.TrackError(ex, true);
            }
        }

        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await DismissBackToHome();
        }

        async Task DismissBackToHome()
        {
            // Taken once so the later dismissal uses the same container even if ParentContainer
            // changes during the first await.
            var parentContainer = ParentContainer;
            if (parentContainer == null)
                return;

            await ClosePrepareHeadsetPage();
            await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }

        async Task ClosePrepareHeadsetPage()
        {
            if (ParentContainer == null)
                return;

            // Uses no transition so these underlying pages vanish silently before the visible
            // slide.
            await ParentContainer.DismissPageTypes(new Type[] { typeof(PrepareHeadsetChatActivitySubPage), typeof(PrepareHeadsetSimpleSubPage) }, SubPageTransition.None);
        }
    }
}
