/*
 * Hosts a camera preview in a frame layout, where an inflated TextureView receives frames from a
 * camera picked by index. StartCamera asks the camera manager to open the device, and
 * CameraStateListener then stores the device here and calls StartPreview. StartPreview needs both
 * an open device and an available texture, so the texture callbacks also call it, and only the
 * later of the two does the work. Once the capture session is configured, UpdatePreview starts a
 * repeating auto-mode preview request on a background thread.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Hardware;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

using ElraVo.Views;

using System;
using System.Linq;
using System.Collections.Generic;

namespace ElraVo.Droid
{
	public class CameraDroid : Android.Widget.FrameLayout, TextureView.ISurfaceTextureListener
	{
		public CameraDevice CameraDevice;
		/// <summary>
		/// Set while an open is pending, so StartCamera ignores repeat calls; the state listener
		/// clears it after open, disconnect or error, and StartCamera clears it itself when no
		/// camera matches.
		/// </summary>
		public bool OpeningCamera { private get; set; }

		private readonly CameraStateListener _mStateListener;
		private CaptureRequest.Builder _previewBuilder;
		private CameraCaptureSession _previewSession;
		private SurfaceTexture _viewSurface;
		private readonly TextureView _cameraTexture;
		private static readonly SparseIntArray Orientations = new SparseIntArray();
		private Size _previewSize;
		private readonly Context _context;
		private CameraManager _manager;
		private string cameraId;
		private Size[] supportedPreviewSizes;
		private HandlerThread _previewThread;

		public CameraDroid(Context context) : base(context)
		{
			_context = context;
			LayoutInflater inflater = LayoutInflater.FromContext(context);
			// Returning here leaves the texture and state listener null, so StartPreview always
			// returns early and StartCamera clears OpeningCamera again.
			if (inflater == null) return;
			View view = inflater.Inflate(Resource.Layout.camera, this);
			_cameraTexture = view?.FindViewById<TextureView>(Resource.Id.cameraTexture);
			if (_cameraTexture != null) _cameraTexture.SurfaceTextureListener = this;

			_mStateListener = new CameraStateListener()
			{
				Camera = this
			};

			Orientations.Append((int)SurfaceOrientation.Rotation0, 0);
			Orientations.Append((int)SurfaceOrientation.Rotation90, 90);
			Orientations.Append((int)SurfaceOrientation.Rotation180, 180);
			Orientations.Append((int)SurfaceOrientation.Rotation270, 270);
		}


		public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
		{
			_viewSurface = surface;
			// StartPreview runs first because ConfigureTransform needs _previewSize; if the camera
			// is not open yet, that size may be unset and no transform is applied.
			StartPreview();
			ConfigureTransform(width, height);
		}

		public bool OnSurfaceTextureDestroyed(SurfaceTexture surface) => true;

		public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
		{
			ConfigureTransform(width, height);
			// Here the transform uses the previous preview size, and StartPreview then picks a
			// size for the new dimensions.
			StartPreview();
		}

		public void OnSurfaceTextureUpdated(SurfaceTexture surface) { }

		public void StartCamera(CameraOptions? options)
		{
			if (_context == null) return;
			// The options value is used as an index into the camera id list; ids beyond the list
			// clear OpeningCamera without opening a camera.
			if (!options.HasValue) return;
			if (OpeningCamera == true) return;

			OpeningCamera = true;

			_manager = (CameraManager)_context.GetSystemService(Context.CameraService);
			var ids = _manager?.GetCameraIdList();

			if (ids?.Length > (int)options.Value && _mStateListener != null)
			{
				cameraId = ids[(int)options.Value];
				// Opening is asynchronous and reports to the state listener, while the supported
				// SurfaceTexture sizes below are read at once, before the device has opened.
				_manager?.OpenCamera(cameraId, _mStateListener, null);
				var mStreamConfigurationMap = (StreamConfigurationMap)_manager?.GetCameraCharacteristics(cameraId)?.Get(CameraCharacteristics.ScalerStreamConfigurationMap);
				supportedPreviewSizes = mStreamConfigurationMap?.GetOutputSizes(Java.Lang.Class.FromType(typeof(SurfaceTexture)));
			}
			else
			{
				OpeningCamera = false;
			}
		}

		public void StopCamera()
		{
			_previewSession?.Close();
			CameraDevice?.Close();
		}

		public bool IsSupportingSquarePreview
		{
			get
			{
				// False until StartCamera has read the sizes; true if any size is square, such as
				// 1080x1080.
				return supportedPreviewSizes?.Any(size => size.Height == size.Width) ?? false;
			}
		}

		public void StartPreview()
		{
			try
			{
				if (CameraDevice == null || _cameraTexture == null || !_cameraTexture.IsAvailable)
					return;

				// Width and Height are this layout's size; the chosen size becomes the texture's
				// buffer size, so frames arrive at that resolution.
				_previewSize = GetOptimalPreviewSize(supportedPreviewSizes, Width, Height);

				var texture = _cameraTexture.SurfaceTexture;
				if (_previewSize != null && texture != null)
					texture.SetDefaultBufferSize(_previewSize.Width, _previewSize.Height);

				Surface surface = new Surface(texture);
				_previewBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
				_previewBuilder.AddTarget(surface);

				// Session setup completes later on a callback; only success stores the session and
				// starts the preview, and failure is ignored.
				CameraDevice.CreateCaptureSession(new List<Surface> { surface }, new CameraCaptureStateListener()
				{
					OnConfigureFailedAction = (CameraCaptureSession session) => { },

					OnConfiguredAction = (CameraCaptureSession session) =>
					{
						_previewSession = session;
						UpdatePreview();
					}
				}, null);
			}
			catch (Java.Lang.IllegalStateException exc)
			{
				System.Console.WriteLine(exc.Message);
                App.AppManager.TrackingManager.TrackError(exc, true);
            }
		}

		/// <summary>
		/// Only for 90 and 270 degree display rotations does it map the view rect onto a buffer
		/// rect centred on the same point and rotate about that centre: Rotation90 (value 1) turns
		/// by 90*(1-2) = -90 and Rotation270 (value 3) by +90. Other rotations set an identity
		/// matrix.
		/// </summary>
		private void ConfigureTransform(int viewWidth, int viewHeight)
		{
			if (_viewSurface == null || _previewSize == null || _context == null) return;
			var rotation = _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>()?.DefaultDisplay?.Rotation;
			Matrix matrix = new Matrix();
			if (rotation == SurfaceOrientation.Rotation90 || rotation == SurfaceOrientation.Rotation270)
			{
				RectF viewRect = new RectF(0, 0, viewWidth, viewHeight);
				RectF bufferRect = new RectF(0, 0, _previewSize.Width, _previewSize.Height);
				var centerX = viewRect.CenterX();
				var centerY = viewRect.CenterY();
				bufferRect.Offset(centerX - bufferRect.CenterX(), centerY - bufferRect.CenterY());
				matrix.SetRectToRect(viewRect, bufferRect, Matrix.ScaleToFit.Fill);
				matrix.PostRotate(90 * ((int)rotation - 2), centerX, centerY);
			}

			_cameraTexture?.SetTransform(matrix);
		}

		private void UpdatePreview()
		{
			try
			{
				if (CameraDevice == null || _previewSession == null || CaptureRequest.ControlMode == null)
					return;

				_previewBuilder?.Set(CaptureRequest.ControlMode, new Java.Lang.Integer((int)ControlMode.Auto));
				// Each call starts a new handler thread for the repeating preview request and quits
				// the previous one.
				HandlerThread thread = new HandlerThread("CameraPreview");
				thread.Start();
				_previewThread?.QuitSafely();
				_previewThread = thread;

				if (thread.Looper == null || _previewBuilder == null)
					return;

				Handler backgroundHandler = new Handler(thread.Looper);
				_previewSession.SetRepeatingRequest(_previewBuilder.Build(), null, backgroundHandler);
			}
			catch (Java.Lang.IllegalStateException exc)
			{
				System.Console.WriteLine(exc.Message);
				App.AppManager.TrackingManager.TrackError(exc, true);
			}
		}

		/// <summary>
		/// The first pass keeps sizes whose width/height ratio is within 0.1 of w/h and picks the
		/// height closest to h; the second pass drops the ratio test if none matched. Example: a
		/// 1080x1920 view (ratio 0.5625) with sizes 1920x1080 and 1280x720 sees both ratios at
		/// 1.78, so the second pass picks 1920x1080, whose height is 840 from 1920. Ties keep the
		/// earlier size.
		/// </summary>
		private Size GetOptimalPreviewSize(IList<Size> sizes, int w, int h)
		{
			double targetRatio = (double)w / (double)h;
			if (sizes == null)
				return null;

			Size optimalSize = null;
			double minDiff = double.MaxValue;
			int targetHeight = h;
			foreach (Size size in sizes)
			{
				if (Math.Abs((double)size.Width / (double)size.Height - targetRatio) > 0.1)
					continue;
				if (Math.Abs(size.Height - targetHeight) < minDiff)
				{
					optimalSize = size;
					minDiff = Math.Abs(size.Height - targetHeight);
				}
			}
			if (optimalSize == null)
			{
				minDiff = double.MaxValue;
				foreach (Size size in sizes)
				{
					if (Math.Abs(size.Height - targetHeight) < minDiff)
					{
						optimalSize = size;
						minDiff = Math.Abs(size.Height - targetHeight);
					}
				}
			}

			return optimalSize;
		}
	}
}
