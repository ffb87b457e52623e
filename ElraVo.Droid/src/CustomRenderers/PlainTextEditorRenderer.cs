/*
 * Renders every Xamarin.Forms Editor on Android with a transparent background and silver hint
 * text. The assembly attribute registers it for the Editor type, and the styling runs in
 * OnElementChanged whenever a native control exists.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using ElraVo.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Editor), typeof(PlainTextEditorRenderer))]
namespace ElraVo.Droid.CustomRenderers
{
	public class PlainTextEditorRenderer : EditorRenderer
	{
		public PlainTextEditorRenderer(Context context)
			: base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			// The base call must run first because it creates the Control that the styling below
			// changes.
			base.OnElementChanged(e);

			if (Control != null)
			{
				// Remove transparent and bottom line
				GradientDrawable gd = new GradientDrawable();
				gd.SetColor(Android.Graphics.Color.Transparent);
				Control.SetBackground(gd);

				Control.SetHintTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Silver));
			}
		}
	}
}
