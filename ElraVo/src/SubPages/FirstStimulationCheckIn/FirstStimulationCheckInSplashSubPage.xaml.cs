/*
 * Shows a splash that closes itself: on appearing it waits two seconds, then removes any check-in
 * and finished-stimulation subpages from its parent container and dismisses the current subpage,
 * with no back navigation allowed meanwhile.
 */
using System.Threading.Tasks;
using ElraVo.SubPages.Stimulation;
using ElraVo.Views;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.FirstStimulationCheckIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstStimulationCheckInSplashSubPage : BaseSubPage
    {
        public FirstStimulationCheckInSplashSubPage()
        {
            InitializeComponent();
            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = false;
            AllowNativeBackButton = false;
            UseBottomSafeAreaiOS = true;
            // Read once at construction, so the button does not follow later headset changes.
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so OnAppearing returns before the delay ends.
            CloseAfterDelay();
        }

        private async Task CloseAfterDelay()
        {
            // Captured before the delay; without a container nothing is dismissed.
            var parentContainer = ParentContainer;
            if (parentContainer == null) return;
            await Task.Delay(2000);
            await parentContainer.DismissPageTypes(
                new[] {typeof(FirstStimulationCheckInSubPage), typeof(FinishedStimulationSubPage)},
                SubPageTransition.SlideHorizontal);
            await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
    }
}
