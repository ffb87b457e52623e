/*
 * Shows one carousel item that either plays a video or, when the bound view model asks for
 * camera-assisted headset positioning, puts a live camera mirror first in Container.
 * Binding-context changes choose the mode, and PlayVideo and StopVideo start or stop whichever one
 * is active. Layout keeps the top element square to the container's width.
 */
using System;
using System.Threading.Tasks;
using ElraVo.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Grid = Xamarin.Forms.Grid;

namespace ElraVo.Views;

public partial class VideoCarouselItemView : Frame
{
    private CameraMirrorView cameraMirrorView;
    public VideoCarouselItemView()
    {
        InitializeComponent();
 
        // Any resize of the container re-squares the top row.
        Container.SizeChanged += this.SetFirstElementToBeSquare;
    }
    
    /// <summary>
    /// The row height is set from the container width, so a container 360 wide gives a row 360
    /// high.
    /// </summary>
    private void SetFirstElementToBeSquare(object sender, EventArgs e) {
        var w = this.Container.Width;
        this.VideoPlayerHeight.Height = w;
    }

    protected override void OnBindingContextChanged() {
        base.OnBindingContextChanged();
        var viewModel = BindingContext as VideoCarouselItemViewModel;

        if (viewModel != null) {
            VideoPlayer.IsVisible = viewModel.CameraAssistedHeadsetPositioning == false;
            if (viewModel.CameraAssistedHeadsetPositioning) {
                InitCameraView();
            }
        }
    }
    
    private void InitCameraView() {
        cameraMirrorView = new CameraMirrorView(){
            HorizontalOptions = LayoutOptions.Fill,
        };
        // Index 0 places the camera view above the existing children.
        Container.Children.Insert(0, cameraMirrorView);
    }

    protected override void LayoutChildren(double x, double y, double width, double height) {
        if (cameraMirrorView != null) {
            // The camera view's height follows the frame's width, which keeps it square.
            cameraMirrorView.HeightRequest = width;
        }
        base.LayoutChildren(x, y, width, height);
    }

    public async Task PlayVideo() {
        var viewModel = BindingContext as VideoCarouselItemViewModel;

        // The mode is read again at call time, and if no camera view exists then nothing starts.
        if (viewModel != null && viewModel.CameraAssistedHeadsetPositioning) {
            await Task.Delay(300); // We need this since this is triggered without an SkiaView to be drawn, and things fail
            cameraMirrorView?.StartCamera();
        }
        else {
            VideoPlayer.Play();
        }
    }

    public void StopVideo() {
        var viewModel = BindingContext as VideoCarouselItemViewModel;
        if (viewModel != null && viewModel.CameraAssistedHeadsetPositioning) {
            cameraMirrorView?.StopCamera();
        }
        else {
            try {
                VideoPlayer.Pause();
            }
            catch (ObjectDisposedException e) {
                Console.WriteLine(e);
            }
        }
    }
}

/// <summary>
/// Only the base MediaElement constructor runs, and no behaviour is added to it.
/// </summary>
public class SaferMediaElement : MediaElement 
{
    public SaferMediaElement()
    {}    
}
