/*
 * Turns off Android's automatic upper-casing of button text for every LargeButton, after the base
 * ButtonRenderer has created the native button.
 */
using Android.Content;

using ElraVo.Droid;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ElraVo.Views;

[assembly: ExportRenderer(typeof(LargeButton), typeof(ElraVo.Droid.LargeButtonRenderer))]
namespace ElraVo.Droid
{
	public class LargeButtonRenderer : ButtonRenderer
	{
		public LargeButtonRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			// The base call has to come first because it creates Control, which the next line
			// uses.
			base.OnElementChanged(e);
			// Stops Android from showing button text in upper case.
			Control.SetAllCaps(false);
		}

	}
}
