namespace ElraVo.ViewModels
{
    /// <summary>
    /// Common type of the rows in the stimulation schedule list: weeks and periods.
    /// </summary>
    public abstract class BaseStimulationScheduleViewModel
    {
    }
}
