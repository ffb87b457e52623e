/*
 * Headset exception subtype with an optional message, told apart by its type.
 */
namespace ElraVo.Headset
{
    public class InvalidCharateristicValue : HeadsetException
    {
        public InvalidCharateristicValue() { }

        public InvalidCharateristicValue(string message): base(message) { }
    }
}
