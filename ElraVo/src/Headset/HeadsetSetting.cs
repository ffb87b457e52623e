namespace ElraVo.Headset
{
    /// <summary>
    /// Setting id, the first byte of a settings packet. The byte values are chosen (the tree does not
    /// give them); they only need to be distinct.
    /// </summary>
    public enum HeadsetSetting : byte
    {
        TargetCurrent = 1,
        CurrentRampUpRate = 2,
        CurrentRampDownRate = 3,
        CurrentQuickRampDown = 4,
        UserDetectedThresholdResistance = 5,
        BatteryLowerProtectionLimit = 6,
        SkipElectrodeDetection = 7,
        DisableTickets = 8,
        MinTicketTime = 9,
        MaxStimulationTime = 10,
        DisconnectFromPhone = 11,
    }
}
