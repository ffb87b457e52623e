/*
 * Registers a renderer for SaferMediaElement that works like the toolkit's MediaElementRenderer,
 * except that layout updates ignore an ObjectDisposedException.
 */
using System;
using Android.Content;
using Android.Runtime;
using ElraVo.Views;
using Xamarin.CommunityToolkit.UI.Views;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SaferMediaElement), typeof(ElraVo.Droid.CustomRenderers.SaferMediaElementRenderer))]
namespace ElraVo.Droid.CustomRenderers
{
    public class SaferMediaElementRenderer : MediaElementRenderer
    {
        public SaferMediaElementRenderer(Context context)
            : base(context)
        {
        }

		protected override void UpdateLayoutParameters()
		{
			try
			{
                // If the view was already disposed, the exception is swallowed and that layout
                // pass is simply skipped.
                base.UpdateLayoutParameters();
			}
            catch(ObjectDisposedException)
			{

			}
		}
    }
}
