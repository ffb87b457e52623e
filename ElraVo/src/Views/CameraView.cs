/*
 * A bindable view that holds which camera to use and whether square preview is supported, and
 * whose start, stop and opened signals are plain events. Its methods only raise these events, so
 * nothing happens unless a handler has subscribed.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.Views
{
    public class CameraView : View
    {
        /// <summary>
        /// Defaults to the rear camera when the property is not set.
        /// </summary>
        public static readonly BindableProperty CameraProperty = BindableProperty.Create("Camera", typeof(CameraOptions), typeof(CameraView), CameraOptions.Rear);
        public CameraOptions Camera
        {
            get { return (CameraOptions)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }

        /// <summary>
        /// Defaults to false, which makes CameraMirrorView use the 4:3 width.
        /// </summary>
        public static readonly BindableProperty IsSupportingSquarePreviewProperty = BindableProperty.Create("IsSupportingSquarePreview", typeof(bool), typeof(CameraView), false);
        public bool IsSupportingSquarePreview 
        { 
            get { return (bool)GetValue(IsSupportingSquarePreviewProperty); }
            set { SetValue(IsSupportingSquarePreviewProperty, value); }
        }

        public event EventHandler CameraOpened;
        public event EventHandler CameraShouldStop;
        public event EventHandler CameraShouldStart;
        
        public void NotifyCameraOpened()
        {
            // Raised with null event args.
            CameraOpened?.Invoke(this, null);
        }

        public void StopCamera()
        {
            CameraShouldStop?.Invoke(this, null);
        }

        public void StartCamera()
        {
            CameraShouldStart?.Invoke(this, null);
        }
    }
}
