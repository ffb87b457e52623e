/*
 * Copies the first plane of the latest ImageReader image into a byte array and raises Photo with
 * it; exceptions are swallowed, and any acquired image is closed in the finally block.
 */
using System;

using Android.Runtime;

namespace ElraVo.Droid
{
	public class ImageAvailableListener : Java.Lang.Object, Android.Media.ImageReader.IOnImageAvailableListener
	{
		public event EventHandler<byte[]> Photo;

		public void OnImageAvailable(Android.Media.ImageReader reader)
		{
			Android.Media.Image image = null;
			try
			{
				image = reader?.AcquireLatestImage();
				var buffer = image?.GetPlanes()?[0].Buffer;
				var bytes = new byte[buffer?.Capacity() ?? 0];
				buffer?.Get(bytes);
				Photo?.Invoke(this, bytes);
			}
			catch (Exception)
			{
			}
			finally
			{
				image?.Close();
			}
		}
	}
}
