// Stand-in for Xamarin.CommunityToolkit.UI.Views.MediaElement: keeps what it is told to play; there is no video player here.
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement));

        public MediaSource Source
        {
            get => (MediaSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect { get; set; }

        public bool ShowsPlaybackControls { get; set; }

        public bool AutoPlay { get; set; }

        public bool IsLooping { get; set; }

        public double Volume { get; set; }

        /// <summary>
        /// Play and Pause do nothing here; the toolkit's MediaElement starts and pauses playback.
        /// </summary>
        public void Play()
        {
        }

        public void Pause()
        {
        }
    }
}
