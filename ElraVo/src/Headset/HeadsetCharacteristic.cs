namespace ElraVo.Headset
{
    /// <summary>
    /// The headset's characteristics. The values are chosen (the tree does not give them): a service
    /// characteristic's value fills the one hex digit of HeadsetModel's UUID format, so they run
    /// 0x2 to 0xA (0x1 is the service itself). The device-info values only need to be distinct;
    /// their UUIDs come from BaseHeadset.DEVICE_INFO_UUIDS.
    /// </summary>
    public enum HeadsetCharacteristic
    {
        Resistance = 0x2,
        TargetCurrent = 0x3,
        MeasuredCurrent = 0x4,
        StimulationStatus = 0x5,
        BatteryLevel = 0x6,
        Ticket = 0x7,
        ErrorCode = 0x8,
        Sound = 0x9,
        Settings = 0xA,

        ManufacturerName = 0x10,
        SerialNumber = 0x11,
        HardwareRevision = 0x12,
        FirmwareRevision = 0x13,
    }
}
