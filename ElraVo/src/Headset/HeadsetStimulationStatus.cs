namespace ElraVo.Headset
{
    /// <summary>
    /// Stimulation status byte of the StimulationStatus characteristic. The byte values are chosen
    /// (the tree does not give them): Unknown is 0, the state MockHeadset starts in and the one a
    /// failed or absent read stands for; the others follow MockHeadset's walk, SelfDiagnostic to
    /// UserDetected and RampUp to QuickRampDown.
    /// </summary>
    public enum HeadsetStimulationStatus : byte
    {
        Unknown = 0,
        Idle = 1,
        SelfDiagnostic = 2,
        WaitForElectrodes = 3,
        ElectrodesDetected = 4,
        WaitForUser = 5,
        UserDetected = 6,
        RampUp = 7,
        CurrentHold = 8,
        RampDown = 9,
        QuickRampDown = 10,
        Fault = 11,
    }
}
