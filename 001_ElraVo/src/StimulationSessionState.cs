namespace ElraVo
{
    /// <summary>
    /// States of a StimulationSessionController. NotStarted comes first, so a new controller starts
    /// in it. Started, Stopped, Inactive and PausedByUser are only read by the Android host's
    /// picture-in-picture view; the controller never sets them.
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
        Started,
        Stopped,
        Inactive,
        PausedByUser,
    }
}
