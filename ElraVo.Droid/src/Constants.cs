/*
 * Holds shared constants: an action name, an extra key, two request codes and one control type.
 */
namespace ElraVo.Droid
{
    public static class Constants
    {
        public const string ACTION_STIMULATION_CONTROL = "media_control";

        public const string EXTRA_CONTROL_TYPE = "control_type";

        public const int REQUEST_START = 1;
        public const int REQUEST_STOP = 2;

        public const int CONTROL_TYPE_STIMULATION_STOP = 1;
    }
}
