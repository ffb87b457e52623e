/*
 * Turns each completed camera capture into a PhotoComplete event, sent with this listener as
 * sender and empty arguments.
 */
using Android.Hardware.Camera2;

using System;

namespace ElraVo.Droid
{
	public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
	{
		public event EventHandler PhotoComplete;

		public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
		{            
			PhotoComplete?.Invoke(this, EventArgs.Empty);
		}
	}
}
