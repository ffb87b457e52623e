/*
 * Headset exception subtype with an optional message, told apart only by its type.
 */
namespace ElraVo.Headset
{
    public class ChargerConnectedException : HeadsetException
    {
        public ChargerConnectedException() { }

        public ChargerConnectedException(string message): base(message) { }
    }
}
