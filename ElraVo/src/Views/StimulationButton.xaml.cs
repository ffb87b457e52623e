/*
 * Toolbar button whose look follows four inputs: whether the current subpage shows it, the running
 * stimulation session, whether the cached treatment program has a mandatory item, and whether the
 * cached next-stimulation response allows stimulation. Cacher events and the public Update methods
 * store their input and rerun UpdateVisualState, which sets visibility, icon, opacity and any ramp
 * animation. Taps are passed on through Clicked, at most one per second.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Api.V2;
using ElraVo.Views.Animation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using ElraVo.SubPages;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationButton : AbsoluteLayout
    {
        private StimulationSessionController stimulationSession;
        private NextStimulationResponseModel nextStimulation;
        private bool isButtonVisible = false;
        private bool existsMandatoryItem = false;
        private bool isClicked = false;

        internal event EventHandler Clicked;

        /// <summary>
        /// Read from the headset each time a ramp animation starts, so the animation begins from
        /// the current level.
        /// </summary>
        private float MeasuredCurrentRatio => (float)App.AppManager.Headset.GetMeasuredCurrentRatio();
        private double HeadsetRampTimeLeft => App.AppManager.Headset.GetRampTimeLeft();

        public StimulationButton()
        {
            InitializeComponent();
            this.InitializeState();
        }

        /// <summary>
        /// Subscribes before loading the cached responses so that later updates are not lost; as
        /// async void started from the constructor, it finishes after construction, and a missing
        /// program counts as having no mandatory item.
        /// </summary>
        private async void InitializeState() {
            App.AppManager.UserManager.UserTreatmentProgramCacher.ResponseLoaded += this.UserTreatmentProgramCacher_ResponseLoaded;
            App.AppManager.UserManager.NextStimulationCacher.ResponseLoaded += this.NextStimulationCacher_ResponseLoaded;

            UserTreatmentProgramResponseModel userTP = await App.AppManager.UserManager.UserTreatmentProgramCacher.LoadCachedResponse();
            this.existsMandatoryItem = userTP?.MandatoryItem != null;
            this.nextStimulation = await App.AppManager.UserManager.NextStimulationCacher.LoadCachedResponse();

            UpdateVisualState();
        }

        void UserTreatmentProgramCacher_ResponseLoaded(UserTreatmentProgramResponseModel response, bool? isUpdated) {
            // Only an explicit false is skipped; true and null both apply the response.
            if(isUpdated == false) {
                return;
            }
            this.existsMandatoryItem = response.MandatoryItem != null;
            UpdateVisualState();
        }

        void NextStimulationCacher_ResponseLoaded(NextStimulationResponseModel response, bool? isUpdated) {
            if(isUpdated == false) {
                return;
            }
            this.nextStimulation = response;
            UpdateVisualState();
        }

        public void UpdateProgress(in float currentStimulationPercentDone)
        {
            SimulationAnimation.StimulationPercentDone = currentStimulationPercentDone;
        }

        public void UpdateCurrentStimulationSession(StimulationSessionController currentStimulationSession)
        {
            this.stimulationSession = currentStimulationSession;
            UpdateVisualState();
        }

        public void UpdateCurrentSubPage(BaseSubPage subPage) {
            this.isButtonVisible = subPage.ShowToolbarStimulationButton;
            UpdateVisualState();
        }

        /// <summary>
        /// Hides and disables every part first, then turns parts back on from the current state.
        /// For example, visible, idle, allowed and no mandatory item gives the play icon at full
        /// opacity; ramping down gives the pause icon, a disabled touch area, the ramp animation
        /// and half opacity.
        /// </summary>
        private async void UpdateVisualState()
        {
            bool isStimulating = stimulationSession != null && stimulationSession.IsStimulating;
            bool isStimulationAllowed = nextStimulation?.IsStimulationAllowed ?? false;

            TouchArea.IsVisible = TouchArea.IsEnabled = isButtonVisible;
            ButtonImage.IsVisible = isButtonVisible;
            ButtonBackground.IsVisible = isButtonVisible && !isStimulating;
            ToolbarCircle.IsEnabled = isButtonVisible;
            ToolbarCircle.IsVisible = isButtonVisible;
            SimulationAnimation.IsEnabled = false;
            SimulationAnimation.IsVisible = false;

            if (isButtonVisible)
            {
                if (isStimulating)
                {
                    SimulationAnimation.IsVisible = true;

                    var isStimulationStopping = stimulationSession?.State == StimulationSessionState.RampingDown;
                    var isStimulationStarting = stimulationSession?.State == StimulationSessionState.RampingUp;
                    // Taps are blocked only while the session ramps down; ramping up and steady
                    // stimulation stay tappable.
                    TouchArea.IsEnabled = !isStimulationStopping;

                    ButtonImage.Source = "resource://ElraVo.Resources.stimulation_pause.svg";
                    if (isStimulationStopping || isStimulationStarting) {
                        // True selects the ramp-up animation; because it is awaited, the opacity
                        // below is set only after the animation call completes.
                        await SimulationAnimation.StartAnimation(isStimulationStarting, this.HeadsetRampTimeLeft, this.MeasuredCurrentRatio);
                    }
                } else {
                    ButtonImage.Source = "resource://ElraVo.Resources.play_rounded_white.svg";
                }

                // A missing next-stimulation response counts as not allowed, so the button is also
                // dimmed until one loads.
                if (this.TouchArea.IsEnabled == false || this.existsMandatoryItem || isStimulationAllowed == false) {
                    this.ButtonImage.Opacity = 0.5;
                    this.ButtonBackground.Opacity = 0.5;
                } else {
                    this.ButtonImage.Opacity = 1;
                    this.ButtonBackground.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Taps within 1000 ms of one that raised Clicked are ignored.
        /// </summary>
        private async void StimulationButton_Clicked(object sender, EventArgs e)
        {
            if(this.isClicked == false) {
                this.isClicked = true;
                this.Clicked?.Invoke(this, EventArgs.Empty);
                await Task.Delay(1000);
                this.isClicked = false;
            }
        }
    }
}
