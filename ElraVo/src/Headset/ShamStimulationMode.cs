/*
 * Runs a sham stimulation session in which the headset's real current and the current shown to the
 * user follow separate state machines. A periodic timer scripts the displayed value up to 2000,
 * where it holds, and later down to 0. During the hold the real current is ramped to zero, then
 * StartEndSequence ramps it back up so the final ramp down begins from a real current. Tingling
 * headsets skip the scripting and report a scaled measured current.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Utils;

namespace ElraVo.Headset
{
    public class ShamStimulationMode : ISpecialStimulationMode
    {
        public const int SHAM_RAMP_UP_TIME = 30; // Duration of fake ramp up in seconds
        public const int SHAM_RAMP_DOWN_TIME = 15; // Duration of fake ramp down in seconds
        /// <summary>
        /// Equals 0.001; ramp rates below divide it by a duration, e.g. SHAM_MAX_CURRENT /
        /// SHAM_RAMP_UP_TIME reaches it over 30 seconds.
        /// </summary>
        public const float SHAM_MAX_CURRENT = 1f / 1000f; // Target current (shoud be higher than sensor trip limit)
        
        /// <summary>
        /// What the real headset current is doing; it changes at different moments from uiState.
        /// </summary>
        enum HeadsetState
        {
            RampDown, CurrentHold, RampUp, None
        }

        /// <summary>
        /// What the displayed current is doing.
        /// </summary>
        enum UiState
        {
            RampUp,
            CurrentHold,
            RampDown,
            None,
        }
        
        private readonly BaseHeadset headset;
        private Timer fakeRampTimer;
        /// <summary>
        /// Displayed value during fake ramps, on the same scale as the 2000 shown during the hold.
        /// </summary>
        private short fakeCurrent;
        /// <summary>
        /// Stays 0 until OnMeasuredCurrent computes it, and is used once uiState is back to None
        /// and to scale the final ramp-down rate.
        /// </summary>
        private float shamCurrentRatio; // Ratio between measured current and reported current
        HeadsetState headsetState = HeadsetState.None;
        UiState uiState = UiState.None;

        private readonly HeadsetSound rampDownSound = new HeadsetSound(75, 1300);
        
        public ShamStimulationMode(BaseHeadset headset)
        {
            this.headset = headset;
            fakeRampTimer = new Timer(FakeRampTimerTick, 1000);
        }

        public async Task WriteDefaultSettings()
        {
            await headset.WriteSetting(HeadsetSetting.TargetCurrent, SHAM_MAX_CURRENT);
            await headset.WriteSetting(HeadsetSetting.CurrentRampUpRate, SHAM_MAX_CURRENT / SHAM_RAMP_UP_TIME);
            await headset.WriteSetting(HeadsetSetting.CurrentRampDownRate, SHAM_MAX_CURRENT / SHAM_RAMP_DOWN_TIME);
            await headset.WriteSetting(HeadsetSetting.CurrentQuickRampDown, SHAM_MAX_CURRENT / 6);
        }
        
        public async Task OnRampUp()
        {
            await headset.WriteSetting(HeadsetSetting.TargetCurrent, SHAM_MAX_CURRENT);

            // A tingling headset ramps the real current over 120 seconds with no scripted display.
            if (headset.IsTingling)
            {
                float rampRate = SHAM_MAX_CURRENT / 120;
                await headset.WriteSetting(HeadsetSetting.CurrentRampUpRate, rampRate);
            }
            else
            {
                float rampRate = SHAM_MAX_CURRENT / SHAM_RAMP_UP_TIME;
                await headset.WriteSetting(HeadsetSetting.CurrentRampUpRate, rampRate);
                SetUiState(UiState.RampUp);
                StartFakeRampTimer();
            }
        }

        public async Task OnCurrentHold()
        {
            if (headset.IsTingling) 
                return;
            
            // With the display still scripted, the real current is taken down to 0;
            // OnMeasuredCurrent moves headsetState to CurrentHold once the reading is 1 or less.
            SetHeadsetState(HeadsetState.RampDown);
            
            // Ramp down to avoid jerks
            float rampRate = SHAM_MAX_CURRENT / SHAM_RAMP_DOWN_TIME;
            await headset.WriteSetting(HeadsetSetting.CurrentRampDownRate, rampRate);
            await headset.WriteSetting(HeadsetSetting.TargetCurrent, 0f);
        }

        public void OnMeasuredCurrent(short measuredCurrent)
        {
            if (headsetState == HeadsetState.RampDown && measuredCurrent <= 1)
                SetHeadsetState(HeadsetState.CurrentHold);
            
            // Example: a fake value of 1000 with 500 measured gives a ratio of 2; during the hold,
            // 400 measured gives 2000 / 400 = 5.
            if (uiState == UiState.RampDown || uiState == UiState.RampUp)
                shamCurrentRatio = (float) fakeCurrent / measuredCurrent;
            else if (uiState == UiState.CurrentHold)
                shamCurrentRatio = (float) (0.002f * 1000000.0 / measuredCurrent);
        }
        
        public short GetCurrentToReport(short measuredCurrent)
        {
            // Example: a measured 500 reports 1000, since 0.002 / 0.001 doubles it.
            if (headset.IsTingling)
                // Transform input current to headset tingling current
                return (short) ((measuredCurrent * 0.002f) / SHAM_MAX_CURRENT);
            if (uiState == UiState.None)
                return (short) (measuredCurrent * shamCurrentRatio);
            if (uiState == UiState.RampDown || uiState == UiState.RampUp)
                return fakeCurrent;
            // The hold always shows 2000, whatever the real current, which is near zero by then.
            return 2000; // Else current hold
        }
        
        public async Task StartEndSequence()
        {
            // Only after the real current has reached zero during the hold is it ramped back up to
            // SHAM_MAX_CURRENT for the ramp down that follows.
            if (headset.StimulationStatus == HeadsetStimulationStatus.CurrentHold &&
                headsetState == HeadsetState.CurrentHold)
            {
                SetHeadsetState(HeadsetState.RampUp);
                float rampRate = SHAM_MAX_CURRENT / SHAM_RAMP_UP_TIME;
                await headset.WriteSetting(HeadsetSetting.CurrentRampUpRate, rampRate);
                await headset.WriteSetting(HeadsetSetting.TargetCurrent, SHAM_MAX_CURRENT);
            }
        }
        
        public async Task OnRampDown()
        {
            if (headset.IsTingling)
            {
                float rampRate = SHAM_MAX_CURRENT / 15;
                await headset.WriteSetting(HeadsetSetting.CurrentRampDownRate, rampRate);
                return;
            }

            // Only do extended ramp down when target current is reached
            if (headsetState == HeadsetState.CurrentHold)
            {
                // The display counts down from the current reading while the headset status
                // switches to RampDown.
                SetUiState(UiState.RampDown);
                
                float rampRate = SHAM_MAX_CURRENT / SHAM_RAMP_DOWN_TIME;
                await headset.WriteSetting(HeadsetSetting.CurrentRampDownRate, rampRate);
                headset.PlaySound(rampDownSound, false);
                await headset.SetStimulationStatus(HeadsetStimulationStatus.RampDown);
                await StartFakeRampTimer();
            }
            else
            {
                // Any other state ends the sequence at once and resets both state machines.
                SetHeadsetState(HeadsetState.None);
                SetUiState(UiState.None);
                
                // End of stim sequence
                float fastRampDownRate = SHAM_MAX_CURRENT / 7.5f;
                // Dividing by the ratio makes the reported current, measured times ratio, fall at
                // SHAM_MAX_CURRENT / 7.5; a ratio of 2 writes SHAM_MAX_CURRENT / 15, and a ratio
                // of 0 or less uses the fast rate unchanged.
                float fakeRampDownRate = shamCurrentRatio > 0 ? fastRampDownRate / shamCurrentRatio : fastRampDownRate;
                await headset.WriteSetting(HeadsetSetting.CurrentRampDownRate, fakeRampDownRate);
                await headset.WriteSetting(HeadsetSetting.TargetCurrent, SHAM_MAX_CURRENT);
            }
        }
        
        public void OnStimulationStopped()
        {
            SetHeadsetState(HeadsetState.None);
            SetUiState(UiState.None);
            // Stopping the timer keeps a running fake ramp from changing fakeCurrent after the
            // session ends.
            StopFakeRampTimer();
        }

        private void SetHeadsetState(HeadsetState newState)
        {
            if (newState != headsetState)
                headsetState = newState;
        }

        private void SetUiState(UiState newState)
        {
            if (newState != uiState)
                uiState = newState;
        }
        
        private async Task StartFakeRampTimer()
        {
            // A fake ramp down starts from the headset's current reading; a fake ramp up starts
            // from 0.
            if (uiState == UiState.RampDown)
                fakeCurrent = headset.MeasuredCurrent;
            else
                fakeCurrent = 0;
            await fakeRampTimer.Start();
        }
        
        private void StopFakeRampTimer()
        {
            fakeRampTimer.Stop();
        }
        
        private void FakeRampTimerTick(object sender, EventArgs e)
        {
            if (uiState == UiState.RampDown)
            {
                // Steps of 133 bring 2000 to 5 after 15 ticks and below zero on the 16th, where it
                // is clamped to 0.
                fakeCurrent -= 133;
                if (fakeCurrent <= 0)
                {
                    fakeCurrent = 0;
                    OnFakeRampFinished();
                }
            }
            else
            {
                // Steps of 16 reach 2000 (0.002 * 1000000) after 125 ticks.
                fakeCurrent += 16;
                if (fakeCurrent >= 0.002f * 1000000.0)
                {
                    fakeCurrent = 2000;
                    OnFakeRampFinished();
                }
            }
        }
        
        private void OnFakeRampFinished()
        {
            StopFakeRampTimer();
            
            // A finished fake ramp down ends the session; a finished fake ramp up switches the
            // display to the fixed hold value.
            if (uiState == UiState.RampDown)
            {
                SetHeadsetState(HeadsetState.None);
                SetUiState(UiState.None);
            }
            else
                SetUiState(UiState.CurrentHold);
        }
    }
}
