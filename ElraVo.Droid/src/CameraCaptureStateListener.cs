/*
 * Adapts the capture-session state callback to two assignable delegates, so a caller can handle
 * configuration success or failure inline; an unset delegate makes that callback do nothing.
 */
using Android.Hardware.Camera2;

using System;

namespace ElraVo.Droid
{
    public class CameraCaptureStateListener : CameraCaptureSession.StateCallback
    {
        public Action<CameraCaptureSession> OnConfigureFailedAction;
        public Action<CameraCaptureSession> OnConfiguredAction;

        public override void OnConfigureFailed(CameraCaptureSession session)
        {                        
            OnConfigureFailedAction?.Invoke(session);
        }

        public override void OnConfigured(CameraCaptureSession session)
        {
            OnConfiguredAction?.Invoke(session);
        }
    }
}
