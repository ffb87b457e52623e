/*
 * Renders Toolbar frames on Android. It turns off outline clipping and tints the frame's existing
 * background white when that background is a GradientDrawable.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using ElraVo.Droid.CustomRenderers;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Toolbar), typeof(ToolbarRenderer))]
namespace ElraVo.Droid.CustomRenderers
{
	public class ToolbarRenderer : FrameRenderer
	{
		public ToolbarRenderer(Context context)
			: base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				// Unlike a hard cast, the 'as' on the next line leaves a background that is not a
				// gradient untouched.
				this.SetClipToOutline(false);
				(Background as GradientDrawable)?.SetColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
			}
		}
	}
}
