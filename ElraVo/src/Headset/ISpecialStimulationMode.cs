using System.Threading.Tasks;

namespace ElraVo.Headset
{
    /// <summary>
    /// A stimulation mode that writes its own settings and may report another current than the
    /// measured one, such as the sham mode.
    /// </summary>
    public interface ISpecialStimulationMode
    {
        Task WriteDefaultSettings();

        Task OnRampUp();

        Task OnCurrentHold();

        Task OnRampDown();

        Task StartEndSequence();

        void OnMeasuredCurrent(short measuredCurrent);

        short GetCurrentToReport(short measuredCurrent);

        void OnStimulationStopped();
    }
}
