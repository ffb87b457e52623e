/*
 * Headset exception subtype whose message is optional, identified only by its type.
 */
namespace ElraVo.Headset
{
    public class NoUserDetectedException : HeadsetException
    {
        public NoUserDetectedException() { }

        public NoUserDetectedException(string message): base(message) { }
    }
}
