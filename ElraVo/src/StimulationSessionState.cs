namespace ElraVo
{
    /// <summary>
    /// States of a StimulationSessionController. NotStarted comes first, so a new controller starts
    /// in it. PausedByUser is only read by the Android host's picture-in-picture view; the controller
    /// never sets it.
    /// </summary>
    public enum StimulationSessionState
    {
        NotStarted,
        RampingUp,
        CurrentHold,
        RampingDown,
        Paused,
        Finished,
        Aborted,
        PausedByUser,
    }
}
