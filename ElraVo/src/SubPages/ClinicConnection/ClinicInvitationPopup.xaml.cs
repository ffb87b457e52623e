using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.ViewModels;

namespace ElraVo.SubPages.ClinicConnection
{
    /// <summary>
    /// A popup for the clinic invitation
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClinicInvitationPopup : BaseSubPage
    {
        #region Private Variables
        /// <summary>
        /// The internal clinic view model
        /// </summary>
        private readonly ClinicViewModel clinicViewModel;
        #endregion

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="clinicViewModel">The <see cref="ClinicViewModel"/> containing the current clinic information</param>
        public ClinicInvitationPopup(ClinicViewModel clinicViewModel)
        {
            // Store the clinic view model
            this.clinicViewModel = clinicViewModel;

            // The fields must be stored before InitializeComponent, because the XAML may build
            // bindings and behaviours that reach into this page once it loads.
            InitializeComponent();

            // Set the page behaviour
            AllowNativeBackButton = false;
            ShowToolbarBackButton = false;
            ShowToolbarMenuButton = false;
            // The popup sheet runs to the bottom edge of the screen, so no iOS bottom inset is
            // added.
            UseBottomSafeAreaiOS = false;
            // The page is presented as a popup over dimmed content, so the back buttons are hidden
            // and the native back button is disabled; the patient has to accept or deny to close
            // it.
            DimBackground = true;

            // Show the stimulation state in the toolbar
            this.ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        #region Content Page Functionality
        /// <summary>
        /// Called when this <see cref="ClinicInvitationPopup"/> appears to set the binding context
        /// </summary>
        public override void OnAppearing()
        {
            // The view model is rebuilt each time the page appears rather than once in the
            // constructor, so it picks up the current ParentContainer and response cacher; the
            // clinic passed to the constructor is reused each time.
            base.OnAppearing();

            // Set the binding context
            BindingContext = new ClinicInvitationViewModel(App.AppManager.UserManager.PatientClinicConnectionsResponseCacher, ParentContainer)
            {
                Clinic = clinicViewModel
            };
        }
        #endregion

        #region UI Event Handling
        /// <summary>
        /// Toggle the button activity indicator visibility and process the change
        /// </summary>
        /// <param name="sender">The object that send this event</param>
        /// <param name="e">The event data associated with this event</param>
        private void DenyButton_Clicked(object sender, EventArgs e)
        {
            // Toggle the activity indicator on the button
            DenyButton.IsActivityIndicatorVisible = true;
        }

        /// <summary>
        /// Toggle the button activity indicator visibility and process the change
        /// </summary>
        /// <param name="sender">The object that send this event</param>
        /// <param name="e">The event data associated with this event</param>
        private void AcceptButton_Clicked(object sender, EventArgs e)
        {
            // Toggle the activity indicator on the button
            AcceptButton.IsActivityIndicatorVisible = true;
        }
        #endregion
    }
}
