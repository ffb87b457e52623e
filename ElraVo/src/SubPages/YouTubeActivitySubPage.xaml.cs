using System;
using ElraVo.SubPages.ChatActivitySubPages;
using ElraVo.Views;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    /// <summary>
    /// Plays one YouTube video. Opened from the chat as an activity, it answers the chat once the
    /// video has ended; opened from a video message or the archive, it only plays.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YouTubeActivitySubPage : BaseChatActivitySubPage
    {
        public YouTubeActivitySubPage(string videoId)
        {
            InitializeComponent();

            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;

            VideoView.VideoEnded += VideoView_VideoEnded;
            VideoView.LoadAndPlayVideo(videoId);
        }

        async void VideoView_VideoEnded()
        {
            if (RespondCallback != null)
            {
                Respond();
            }

            await Dismiss(SubPageTransition.SlideHorizontal);
        }
    }
}
