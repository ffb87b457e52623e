/*
 * Builds a dimmed popup page bound to a clinic view model, with the back and menu buttons hidden
 * and the stimulation button shown only while the headset stimulates.
 */
using ElraVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.ClinicConnection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClinicInvitationDeniedPopup : BaseSubPage
    {
        public ClinicInvitationDeniedPopup(ClinicViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();
            AllowNativeBackButton = false;
            ShowToolbarBackButton = false;
            ShowToolbarMenuButton = false;
            DimBackground = true;
            // Read once when the popup is built, so the button reflects the headset state at that
            // moment.
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }
    }
}
