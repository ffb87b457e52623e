/*
 * Firmware-update error thrown when no DFU-mode device is discovered within the timeout.
 */
namespace ElraVo.Headset
{
    public class DfuDeviceNotDiscoveredException : FirmwareUpdateException
    {
        public DfuDeviceNotDiscoveredException(string message): base(message) { }
    }
}
