/*
 * Headset exception subtype, constructible with or without a message string.
 */
namespace ElraVo.Headset
{
    public class StimulationStatusException : HeadsetException
    {
        public StimulationStatusException() { }

        public StimulationStatusException(string message): base(message) { }
    }
}
