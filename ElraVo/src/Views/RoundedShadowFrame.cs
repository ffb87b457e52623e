/*
 * Presets a Frame with corners rounded to 10 and an Android elevation of 5, with the Frame's own
 * shadow turned off.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ElraVo.Views
{
    public class RoundedShadowFrame : Frame
    {
        public RoundedShadowFrame()
        {
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetElevation(5);
            CornerRadius = 10;
            HasShadow = false;
            // Child content is not clipped, so it can draw past the rounded corners.
            IsClippedToBounds = false;
        }
    }
}
