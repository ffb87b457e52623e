/*
 * Shows a camera preview for debugging, running the camera only while the page is on screen.
 */
using ElraVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Pages.DebugPage;

public partial class CameraDebugPage : BasePage
{
public CameraDebugPage()
{
// This must run first because it builds the CameraView used by the overrides below.
InitializeComponent();
}
protected override void OnAppearing()
{
base.OnAppearing();
CameraView.StartCamera();
}
protected override void OnDisappearing()
{
base.OnDisappearing();
CameraView.StopCamera();
}
}
