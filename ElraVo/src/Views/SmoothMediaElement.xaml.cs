/*
 * Shows a still image over a media element and crossfades to the media: size and image source
 * reach both children when the binding context changes, and SmoothStart later sets the media
 * source and fades the image out.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmoothMediaElement : Grid
    {
        public MediaSource AnimationSource { get; set; }
        public ImageSource ImageSource { get; set; }

        public SmoothMediaElement()
        {
            InitializeComponent();
        }

        public async Task SmoothStart()
        {
            Animation.Source = AnimationSource;

            await Task.Delay(500);

            // The fade is not awaited, so SmoothStart returns after the 500 ms delay while the
            // one-second fade keeps running.
            Image.FadeTo(0, 1000, Easing.CubicIn);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            Animation.HeightRequest = HeightRequest;
            Animation.WidthRequest = WidthRequest;

            Image.HeightRequest = HeightRequest;
            Image.WidthRequest = WidthRequest;
            Image.Source = ImageSource;
        }
    }
}
