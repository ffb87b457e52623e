/*
 * Renders the shared CameraView on Android with a CameraDroid and relays the view's start and stop
 * events to it. On element change the native view is created once, handlers are attached to the
 * new element and removed from the old one. Starting opens the camera, then copies the
 * square-preview flag back and calls NotifyCameraOpened, including when StartCamera returned
 * early; the flag comes from sizes read synchronously, while the device itself opens later.
 */
using Android.Content;

using ElraVo.Droid;
using ElraVo.Views;

using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CameraView), typeof(ElraVo.Droid.CameraViewServiceRenderer))]
namespace ElraVo.Droid
{
	public class CameraViewServiceRenderer : ViewRenderer<CameraView, CameraDroid>
	{
		CameraDroid nativeCameraView;
		CameraView formsCameraView;

		public CameraViewServiceRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<CameraView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null)
			{
				if (Control == null && Context != null)
				{
					nativeCameraView = new CameraDroid(Context);      
					SetNativeControl(nativeCameraView);
				}

				formsCameraView = e.NewElement;
				formsCameraView.CameraShouldStart += OnCameraShouldStart;
				formsCameraView.CameraShouldStop += OnCameraShouldStop;
			}

			if (e.OldElement != null)
			{
				e.OldElement.CameraShouldStart -= OnCameraShouldStart;
				e.OldElement.CameraShouldStop -= OnCameraShouldStop;
			}
		}

		private void OnCameraShouldStart(object sender, System.EventArgs e)
		{
			if (formsCameraView == null || nativeCameraView == null) return;

			nativeCameraView.StartCamera(formsCameraView.Camera);

			formsCameraView.IsSupportingSquarePreview = nativeCameraView.IsSupportingSquarePreview;
			formsCameraView.NotifyCameraOpened();
		}

		private void OnCameraShouldStop(object sender, System.EventArgs e)
		{
			nativeCameraView?.StopCamera();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
