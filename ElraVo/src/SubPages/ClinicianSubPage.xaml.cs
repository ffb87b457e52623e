/*
 * Clinician sub-page that shows a menu button but no back button, and dims its demo stimulation
 * card while the headset is stimulating. It subscribes to the headset's stimulation status event
 * when it appears and unsubscribes when it is removed, so the toolbar stimulation button and the
 * card's opacity follow each status change. Tapping the card passes the request to the app
 * manager.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.Views;
using ElraVo.Localization;
using ElraVo.Headset;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClinicianSubPage : BaseSubPage
    {

        public ClinicianSubPage()
        {
            InitializeComponent();

            Title = Lang.ClinicianSubPage_Title;

            AllowNativeBackButton = false;

            ShowToolbarBackButton = false;
            ShowToolbarMenuButton = true;
            // This sets only the starting state; later changes arrive through
            // OnStimulationStatusChanged after the page appears.
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            App.AppManager.Headset.StimulationStatusChanged += OnStimulationStatusChanged;
            DemoStimulationCard.Opacity = App.AppManager.Headset.IsStimulating ? 0.5 : 1.0;
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            App.AppManager.Headset.StimulationStatusChanged -= OnStimulationStatusChanged;
        }

        private void OnStimulationStatusChanged(HeadsetStimulationStatus status)
        {
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
            // Uses the same rule as OnAppearing: opacity is 0.5 while stimulating and 1.0
            // otherwise.
            DemoStimulationCard.Opacity = App.AppManager.Headset.IsStimulating ? 0.5 : 1.0;
        }
                
        private void DemoStimulationCard_Tapped(object sender, System.EventArgs e)
        {
            App.AppManager.NotifyInClinicStimulationButtonClicked();
        }
    }
}
