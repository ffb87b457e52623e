/*
 * Shows a live front-camera preview once camera permission is granted, or a localized message when
 * it is not, and hides the activity indicator either way. The constructor starts the asynchronous
 * permission check, and on success builds a clipping AbsoluteLayout around a CameraView and asks
 * it to start. When the camera reports it has opened, the preview width is set from whether square
 * preview is supported. StartCamera and StopCamera do nothing until the CameraView exists.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.Views
{
    public partial class CameraMirrorView : ContentView
    {
        private CameraView cameraView;

        public CameraMirrorView()
        {
            InitializeComponent();

            // The returned task is not awaited, so the constructor returns before the permission
            // check ends and cameraView can still be null when StartCamera or StopCamera are
            // called.
            Init();
        }

        private async Task Init()
        {
            if (await CheckCameraPermissions())
            {
                InitCameraView();
            }
            else
            {
                PermissionNeededLabel.Text = Lang.CameraPositioning_camera_error;
                PermissionNeededLabel.IsVisible = true;
            }

            // Runs after both branches, so the spinner stops whether or not the preview appears.
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
        }

        private void InitCameraView()
        {
            cameraView = new CameraView
            {
                HorizontalOptions = LayoutOptions.Fill,
                Camera = CameraOptions.Front
            };

            cameraView.CameraOpened += CameraView_CameraOpened;

            AbsoluteLayout.SetLayoutFlags(cameraView, AbsoluteLayoutFlags.All);
            // With all flags proportional, these bounds centre the view and give it the layout's
            // full width and height.
            AbsoluteLayout.SetLayoutBounds(cameraView, new Rectangle(0.5, 0.5, 1, 1));

            AbsoluteLayout absoluteLayout = new AbsoluteLayout
            {
                IsClippedToBounds = true
            };
            absoluteLayout.Children.Add(cameraView);

            // Replaces whatever content InitializeComponent set.
            Content = absoluteLayout;

            StartCamera();
        }

        public void StartCamera()
        {
            cameraView?.StartCamera();
        }

        public void StopCamera()
        {
            cameraView?.StopCamera();
        }

        private void CameraView_CameraOpened(object sender, EventArgs e)
        {
            // Width is proportional to the layout, so 4/3 makes the preview wider than the view: a
            // 300-wide layout gets a 400-wide preview, centred, with 50 clipped on each side.
            double ratio = (cameraView?.IsSupportingSquarePreview ?? false) ? 1.0 : (4.0 / 3.0);

            AbsoluteLayout.SetLayoutBounds(cameraView, new Rectangle(0.5, 0.5, ratio, 1));
        }

        private static async Task<bool> CheckCameraPermissions()
        {
            try
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                if (status == PermissionStatus.Denied)
                {
                    // A denied status first shows an explanatory alert, then still falls through
                    // to a new request.
                    await Application.Current.MainPage.DisplayAlert(Lang.Permission_required_alert_title, Lang.CameraMirrorView_CheckCameraPermissions_Allow_to_access_the_camera, Lang.Alert_ok);
                }

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();
                }

                return status == PermissionStatus.Granted;
            }
            catch (PermissionException exception)
            {
                // Permission failures are logged and reported as not granted, so Init shows the
                // error label.
                App.AppManager.TrackingManager.TrackError(exception, true);
                Console.WriteLine(exception);
                return false;
            }
        }
    }
}
