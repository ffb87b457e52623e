/*
 * Switches a square area between an instruction video, an error message and a live camera mirror,
 * using EmptyFrame as a fade curtain. Each public Show method fades EmptyFrame in over 300 ms,
 * changes which content is visible behind it, then fades it out again. On iOS a video is shown by
 * revealing the preset player whose Source string matches the request; on other platforms one
 * shared player is given the new source and played. The camera view is built when it is needed,
 * placed just beneath EmptyFrame, and discarded by HideCameraMirror, so showing the camera again
 * builds a fresh one.
 */
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ElraVo.Views;
using System.Timers;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace ElraVo.SubPages.Headset
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrepareHeadsetSimpleVideoView : Grid
    {
        /// <summary>
        /// Null whenever no camera is shown; ShowCameraMirror creates it and HideCameraMirror
        /// stops, removes and clears it.
        /// </summary>
        CameraMirrorView cameraMirrorView;
        /// <summary>
        /// Times in milliseconds; CAMERA_INIT_TIME is how long ShowCameraMirror waits after
        /// starting the camera before lifting the curtain.
        /// </summary>
        const int VIDEO_FADE_TIME = 300, VIDEO_INIT_TIME = 300, CAMERA_INIT_TIME = 700;

        public string ErrorMessage
        {
            get => ErrorMessageLabel.Text;
            set => ErrorMessageLabel.Text = value;
        }

        public string ProgressText
        {
            get => ProgressLabel.Text;
            set => ProgressLabel.Text = value;
        }

        /// <summary>
        /// These strings convert to MediaSource values; ShowVideo compares against them to pick the
        /// iOS player and to decide whether to show the spinner.
        /// </summary>
        public readonly MediaSource
            TurnOnHeadsetVideo = "ms-appx:///turn_on.mp4",
            AttachPadsVideo = "ms-appx:///mount_pads.mp4",
            PutOnHeadsetVideo = "ms-appx:///put_on_headset.mp4";

        //Android crashes when playing mp4s with different codecs. 
        //All videos must be recoded to avoid this. For now, separate players for iOS
        readonly SaferMediaElement[] iOSVideoPlayers;

        public PrepareHeadsetSimpleVideoView()
        {
            InitializeComponent();
            // Players are later matched to a request by comparing Source strings, so if no
            // player's Source matches, no iOS player becomes visible.
            iOSVideoPlayers = new SaferMediaElement[] { VideoPlayeriOSTurnOnHeadset, VideoPlayeriOSAttachPads, VideoPlayeriOSPutOnHeadset };

            Container.SizeChanged += (sender, args) =>
            {
                // Keeps the video row square by setting its height to the container's current
                // width.
                VideoPlayerRow.Height = Container.Width;
            };
        }

        public async Task ShowVideo(MediaSource videoSource)
        {
            //Show the video and hide the camera
            await EmptyFrame.FadeTo(1, 300U, Easing.CubicIn);
            ErrorMessageFrame.IsVisible = false;

            if (Device.RuntimePlatform == Device.iOS)
            {
                //Android crashes when playing mp4s with different codecs. 
                //All videos must be recoded to avoid this. For now, separate players for iOS
                iOSVideoPlayers.ForEach(player => player.IsVisible = player.Source?.ToString() == videoSource.ToString());
                VideoPlayerAndroid.IsVisible = false;
            }
            else
            {
                VideoPlayerAndroid.Source = videoSource;
                VideoPlayerAndroid.IsVisible = true;
                VideoPlayerAndroid.Play();
            }

            // The scanning spinner appears with the turn-on video and is hidden for every other
            // source.
            ScanningSpinnerFrame.IsVisible = videoSource == TurnOnHeadsetVideo;

            // The camera is removed while the curtain is opaque, between two 150 ms pauses.
            await Task.Delay(150);
            HideCameraMirror();

            await Task.Delay(150);
            await EmptyFrame.FadeTo(0, 300U, Easing.CubicIn);
        }

        public async Task ShowErrorMessage()
        {
            await EmptyFrame.FadeTo(1, 300U, Easing.CubicIn);
            // On iOS every player is hidden, while on other platforms the player is paused and
            // stays visible under the error frame.
            if (Device.RuntimePlatform == Device.iOS)
                iOSVideoPlayers.ForEach(player => player.IsVisible = false);
            else
                VideoPlayerAndroid.Pause();

            ErrorMessageFrame.IsVisible = true;

            await Task.Delay(150);
            HideCameraMirror();

            await Task.Delay(150);
            await EmptyFrame.FadeTo(0, 300U, Easing.CubicIn);
        }

        public async Task ShowCameraMirror()
        {
            //Show the camera and hide the video
            await EmptyFrame.FadeTo(1, 300U, Easing.CubicIn);

            if (Device.RuntimePlatform == Device.iOS)
            {
                iOSVideoPlayers.ForEach(player => player.IsVisible = false);
                ErrorMessageFrame.IsVisible = false;
            }
            else
            {
                VideoPlayerAndroid.Pause();
                ErrorMessageFrame.IsVisible = false;
            }

            if (cameraMirrorView == null)
            {
                cameraMirrorView = new CameraMirrorView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    HeightRequest = Container.Width
                };
            }

            try
            {
                // Inserting at EmptyFrame's index puts the camera just before it in child order,
                // so the curtain is drawn on top of the camera.
                int index = Container.Children.IndexOf(EmptyFrame);
                Container.Children.Insert(index, cameraMirrorView);
                cameraMirrorView.StartCamera();
            }
            catch (InvalidOperationException e)
            {
                // The failure is reported to App Center and the transition still finishes, fading
                // the curtain out.
                Crashes.TrackError(e);
            }

            await Task.Delay(CAMERA_INIT_TIME);
            await EmptyFrame.FadeTo(0, 300U, Easing.CubicIn);
        }

        public void HideCameraMirror()
        {
            // When no camera is shown this does nothing, which is why both Show methods can call
            // it unconditionally.
            if (cameraMirrorView != null)
            {
                cameraMirrorView?.StopCamera();
                Container?.Children?.Remove(cameraMirrorView);
                cameraMirrorView = null;
            }
        }
    }
}
