namespace ElraVo.Headset
{
    /// <summary>
    /// Error code byte of the ErrorCode characteristic. The byte values are chosen (the tree does
    /// not give them): NoError is 0, which a failed read also yields, the headset's own codes follow,
    /// and the app-side codes (UnknownError, Disconnected, ReadWriteFailure) sit at the top of the
    /// byte range, away from the headset's. The integer value is what a chat conversation receives.
    /// </summary>
    public enum HeadsetErrorCode : byte
    {
        NoError = 0,
        BatteryLow = 1,
        ChargerConnected = 2,
        CrOverResistance = 3,
        ElectrodeDetectionPadUserClosed = 4,
        NotEnoughTicketTime = 5,
        StimulationTimeExceeded = 6,
        SelfTestFault = 7,
        SelfTestFaultBoostDriver = 8,
        SelfTestFaultChargePump = 9,
        SelfTestFaultCr22v5NotShorted = 10,
        SelfTestFaultCr2v5NotShorted = 11,
        SelfTestFaultCrDriver = 12,
        SelfTestFaultNpnCrBjt = 13,
        SelfTestFaultSinkOverCurrentProtection = 14,
        SelfTestFaultVrefDisableOnEstop = 15,

        ReadWriteFailure = 253,
        Disconnected = 254,
        UnknownError = 255,
    }
}
