/*
 * A TextureView that can be held to a width-to-height ratio: SetAspectRatio stores the ratio and
 * requests a new layout, and OnMeasure then shrinks one side so the view fits inside the size the
 * parent offers.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace ElraVo.Droid
{
	public class CameraTextureView : TextureView
	{
		private int _mRatioWidth;
		private int _mRatioHeight;
		public CameraTextureView(Context context) : base(context, null) { }

		public CameraTextureView(Context context, IAttributeSet attrs) : base(context, attrs, 0)
		{
		}

		public CameraTextureView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}


		public void SetAspectRatio(int width, int height)
		{
			if (width < 0 || height < 0)
			{
				throw new Java.Lang.IllegalArgumentException("Size cannot be negative.");
			}

			// Repeating the same ratio skips the relayout; a zero on either side turns the ratio
			// off.
			if (_mRatioWidth == width && _mRatioHeight == height)
				return;

			_mRatioWidth = width;
			_mRatioHeight = height;
			RequestLayout();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			var width = MeasureSpec.GetSize(widthMeasureSpec);
			var height = MeasureSpec.GetSize(heightMeasureSpec);
			if (_mRatioWidth == 0 || _mRatioHeight == 0)
			{
				base.SetMeasuredDimension(width, height);
			}
			else
			{
				// Example with ratio 3:4 and 1080x2000 offered: 2000*3/4 = 1500 exceeds 1080, so
				// the view measures 1080 by 1080*4/3 = 1440, using integer division.
				if (width < height * _mRatioWidth / _mRatioHeight)
				{
					SetMeasuredDimension(width, width * _mRatioHeight / _mRatioWidth);
				}
				else
				{
					SetMeasuredDimension(height * _mRatioWidth / _mRatioHeight, height);
				}
			}
		}
	}
}
