/*
 * Draws ToolbarCircle frames on Android with the Corner drawable resource tinted white and outline
 * clipping turned off. The styling is applied when a new element is attached.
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

[assembly: ExportRenderer(typeof(ToolbarCircle), typeof(ToolbarCircleRenderer))]
namespace ElraVo.Droid.CustomRenderers
{
	public class ToolbarCircleRenderer : FrameRenderer
	{
		public ToolbarCircleRenderer(Context context)
			: base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				// With clipping off, content drawn past the frame's outline is not cut off.
				this.SetClipToOutline(false);
				// Setting the resource first makes Background the Corner drawable, which the next
				// line then tints white.
				SetBackgroundResource(Resource.Drawable.Corner);
				((GradientDrawable)Background)?.SetColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
			}
		}
	}
}
