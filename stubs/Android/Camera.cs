// Stand-in for the Mono.Android camera and media members ElraVo.Droid uses (Android.Hardware.Camera2, Android.Media): a phone with a rear camera "0" and a front camera "1" whose preview runs without pictures.
using System.Collections.Generic;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Hardware.Camera2
{
	public class CameraManager : Java.Lang.Object
	{
		public string[] GetCameraIdList() => new[] { "0", "1" };

		// Opening is asynchronous: the callback hears of it once the main thread is free.
		public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
		{
			// Any id opens in this stub and the handler is ignored, whereas Android throws
			// IllegalArgumentException for an unknown id and needs the camera permission.
			AndroidHost.Post(() => callback.OnOpened(new CameraDevice()));
		}

		public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new CameraCharacteristics();
	}

	public class CameraCharacteristics : Java.Lang.Object
	{
		public static Key ScalerStreamConfigurationMap { get; } = new Key();

		public Java.Lang.Object Get(Key key) => key == ScalerStreamConfigurationMap ? new Params.StreamConfigurationMap() : null;

		public class Key : Java.Lang.Object
		{
		}
	}

	public enum CameraError
	{
		CameraInUse = 1,
		CameraDevice = 4
	}

	public enum CameraTemplate
	{
		Preview = 1
	}

	public enum ControlMode
	{
		Off = 0,
		Auto = 1
	}

	public class CameraDevice : Java.Lang.Object
	{
		public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder();

		public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
		{
			AndroidHost.Post(() => callback.OnConfigured(new CameraCaptureSession()));
		}

		public void Close()
		{
		}

		public abstract class StateCallback : Java.Lang.Object
		{
			protected StateCallback()
			{
			}

			public abstract void OnOpened(CameraDevice camera);
			public abstract void OnDisconnected(CameraDevice camera);
			public abstract void OnError(CameraDevice camera, CameraError error);
		}
	}

	public class CaptureRequest : Java.Lang.Object
	{
		public static Key ControlMode { get; } = new Key();

		public class Key : Java.Lang.Object
		{
		}

		public class Builder : Java.Lang.Object
		{
			public void AddTarget(Surface outputTarget)
			{
			}

			public void Set(Key key, Java.Lang.Object value)
			{
			}

			public CaptureRequest Build() => new CaptureRequest();
		}
	}

	public class CameraCaptureSession : Java.Lang.Object
	{
		public void Close()
		{
		}

		/// <summary>
		/// The listener is never called in this stub, where Android reports each captured frame to
		/// it.
		/// </summary>
		public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler) => 1;

		public abstract class StateCallback : Java.Lang.Object
		{
			protected StateCallback()
			{
			}

			public abstract void OnConfigured(CameraCaptureSession session);
			public abstract void OnConfigureFailed(CameraCaptureSession session);
		}

		public abstract class CaptureCallback : Java.Lang.Object
		{
			protected CaptureCallback()
			{
			}

			public virtual void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
			{
			}
		}
	}

	public class TotalCaptureResult : Java.Lang.Object
	{
	}
}

namespace Android.Hardware.Camera2.Params
{
	using Android.Util;

	public class StreamConfigurationMap : Java.Lang.Object
	{
		public Size[] GetOutputSizes(Java.Lang.Class klass) =>
			new[] { new Size(1920, 1080), new Size(1440, 1080), new Size(1280, 720), new Size(1088, 1088), new Size(640, 480) };
	}
}

namespace Android.Media
{
	public class ImageReader : Java.Lang.Object
	{
		/// <summary>
		/// Always null in this stub, so no frame ever arrives.
		/// </summary>
		public Image AcquireLatestImage() => null;

		public interface IOnImageAvailableListener
		{
			void OnImageAvailable(ImageReader reader);
		}
	}

	public class Image : Java.Lang.Object
	{
		public Plane[] GetPlanes() => new Plane[0];

		public void Close()
		{
		}

		public class Plane : Java.Lang.Object
		{
			public Java.Nio.ByteBuffer Buffer { get; }
		}
	}
}
