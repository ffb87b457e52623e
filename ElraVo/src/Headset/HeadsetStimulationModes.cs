namespace ElraVo.Headset
{
    /// <summary>
    /// Stimulation mode the server asks for. Active comes first, so a new headset starts in it.
    /// </summary>
    public enum HeadsetStimulationModes
    {
        Active,
        LowActive,
        Sham,
        Zero,
    }
}
