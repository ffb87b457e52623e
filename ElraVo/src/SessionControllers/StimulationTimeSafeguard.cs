/*
 * Listens to the headset's current reports and pauses the app's current stimulation session once
 * it overruns its scheduled end. Each report is checked only while the headset is stimulating, is
 * not ramping down, and a session exists.
 */
using ElraVo.Headset;
using ElraVo.Managers;

namespace ElraVo.SessionControllers
{
    public class StimulationTimeSafeguard
    {
        const int ACTIVATE_SAFEGUARD_AFTER_SECONDS = 5;

        readonly BaseHeadset headset;
        readonly SegmentManager trackingManager;

        
        public StimulationTimeSafeguard(BaseHeadset headset, SegmentManager trackingManager)
        {
            this.headset = headset;
            this.trackingManager = trackingManager;
            headset.CurrentChanged += Headset_CurrentChanged;
        }

        private void Headset_CurrentChanged(short reportedCurrent, short actualCurrent)
        {
            var sessionController = App.AppManager.CurrentStimulationSession;

            if(headset.IsStimulating && !headset.IsRampingDown && sessionController != null)
            {
                // SecondsLeft turns negative after the scheduled end. Example: -6 pauses but -5
                // does not, so this acts only after more than five seconds of overrun, checked on
                // every current report.
                if(sessionController.SecondsLeft < -ACTIVATE_SAFEGUARD_AFTER_SECONDS)
                {
                    trackingManager.TrackStimulationTimeSafeguardActivated(sessionController?.SecondsLeft ?? 0, headset.GetStimulationDuration());
                    sessionController?.PauseStimulation();
                }
            }
        }
    }
}
