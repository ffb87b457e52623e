/*
 * Headset exception for firmware-update failures, always created with a message.
 */
namespace ElraVo.Headset
{
    public class FirmwareUpdateException : HeadsetException
    {
        public FirmwareUpdateException(string message): base(message) { }
    }
}
