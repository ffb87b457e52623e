/*
 * Renders every Xamarin.Forms Entry on Android with a transparent background, silver hint text and
 * keyboard suggestions turned off. The styling is applied in OnElementChanged whenever the native
 * control exists.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using ElraVo.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Entry), typeof(TextInputRenderer))]
namespace ElraVo.Droid.CustomRenderers
{
	public class TextInputRenderer : EntryRenderer
	{
		public TextInputRenderer(Context context)
			: base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				// Remove Underline
				GradientDrawable gd = new GradientDrawable();
				gd.SetColor(Android.Graphics.Color.Transparent);
				Control.SetBackground(gd);

				// OR-ing the flag into the current input type keeps whatever type the base
				// renderer set and adds only the no-suggestions flag.
				Control.SetRawInputType(Control.InputType | Android.Text.InputTypes.TextFlagNoSuggestions);
				Control.SetHintTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Silver));
			}
		}
	}
}
