/*
 * A Frame with no shadow, margin or padding that lets content draw past its bounds.
 */
using Xamarin.Forms;

namespace ElraVo.Views
{
	public class MediaViewShadowFrame : Frame
	{
		public MediaViewShadowFrame()
		{
			HasShadow = false;
			Margin = 0;
			Padding = 0;
			IsClippedToBounds = false;
		}
	}
}
