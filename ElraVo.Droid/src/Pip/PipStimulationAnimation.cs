/*
 * Draws a stimulation status graphic with SkiaSharp: a shadowed white disc on a blue background, a
 * teal arc for the percent done, and either centred text or a yellow circle whose size is
 * animated. Colours come from the Forms application resources and the bold typeface from the
 * IAssetHelper dependency, so Application.Current must exist before construction. StartAnimation
 * steps the circle scale linearly at about 30 frames per second, and each step invalidates the
 * view so OnPaintSurface redraws from the current fields.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using ElraVo.Utils;

using SkiaSharp;
using SkiaSharp.Views.Android;

using System.Threading;
using System.Diagnostics;
using Android.Widget;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;

using System;

namespace ElraVo.Droid.Pip
{
	[Register("ElraVo.Droid.PipStimulationAnimation")]
	public class PipStimulationAnimation : SKCanvasView
	{
		/// <summary>
		/// About 33.3 ms between frames.
		/// </summary>
		private const float FrameTime = 1000f / 30;

		private CancellationTokenSource animationCancellationTokenSource;
		private float animatedCircleScale;
		private float stimulationPercentDone;
		private string textInCircle;
		private SKColor flowBlueSkColor;
		/// <summary>
		/// Set by each animation run; when the scale is exactly 0, the full circle is drawn only if
		/// this is false.
		/// </summary>
		private bool isRampingDown;

		private SKPaint solidArch       = new SKPaint();
		private SKPaint whiteBackground = new SKPaint();
		private SKPaint animatedCircle  = new SKPaint();
		private SKPaint textPaint       = new SKPaint();


		public PipStimulationAnimation(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init();
		}

		public PipStimulationAnimation(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Init();
		}

		protected PipStimulationAnimation(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Init();
		}

		public PipStimulationAnimation(Context context) : base(context)
		{
			Init();
		}
		/// <summary>
		/// A null argument keeps the current text. Nothing here clears the text, so once it is set
		/// it is drawn instead of the animated circle on every later paint.
		/// </summary>
		public void ShowTextInCircle(string text)
		{
			if (text != null)
			{
				textInCircle = text;
				Invalidate();
			}
		}

		private void Init()
		{
			flowBlueSkColor = SKColor.Parse(((Xamarin.Forms.Color)Application.Current.Resources["FlowBlueLightColor"]).ToHexString(true));

			solidArch = new SKPaint
			{
				Style       = SKPaintStyle.Stroke,
				Color       = SKColor.Parse(((Xamarin.Forms.Color)Application.Current.Resources["FlowTealLightColor"]).ToHexString(true)),
				StrokeCap   = SKStrokeCap.Round,
				IsAntialias = true,
			};

			whiteBackground = new SKPaint
			{
				Style       = SKPaintStyle.Fill,
				Color       = SKColors.White,
				IsAntialias = true,
				ImageFilter = SKImageFilter.CreateDropShadow(0f, 0, 8, 8, SKColor.Parse(((Xamarin.Forms.Color)Application.Current.Resources["FlowBlueDarkColor"]).ToHexString(true)))
			};

			animatedCircle = new SKPaint
			{
				Style       = SKPaintStyle.Fill,
				Color       = SKColor.Parse(((Xamarin.Forms.Color)Application.Current.Resources["FlowYellowLightColor"]).ToHexString(true)),
				IsAntialias = true,
			};

			textPaint = new SKPaint
			{
				Color       = flowBlueSkColor,
				Typeface    = GetCharacterTypeFace(true),        
				FakeBoldText= true,
				IsAntialias = true,
				TextAlign   = SKTextAlign.Center
			};

			PaintSurface += OnPaintSurface;
		}

		public async Task StartAnimation(bool isScalingUp, double animationDuration, float startScale)
		{            
			// Cancelling the previous token makes the old loop stop at its next delay and skip its
			// final assignment, so it cannot overwrite the new run's scale.
			this.StopAnimation();

			// Maps startScale 0..1 onto 0.01..1, e.g. 0 gives 0.01 and 0.5 gives 0.505; shrinking
			// also ends at 0.01, so the circle keeps a small positive radius.
			var startScaleMapped = 0.01f + 0.99f * startScale;
			var targetScale = isScalingUp ? 1f : 0.01f;

			await RunScaleAnimation(animationDuration, startScaleMapped, targetScale);
		}

		private void StopAnimation()
		{
            animationCancellationTokenSource?.Cancel();
        }

		private async Task RunScaleAnimation(double animationDuration, float startScale, float targetScale)
		{
			animationCancellationTokenSource = new CancellationTokenSource();
			var cancellationToken = animationCancellationTokenSource.Token;

			animatedCircleScale = startScale;
			isRampingDown = targetScale < startScale;

			var durationInMilliseconds = animationDuration * 1000;
			var scaleChange = targetScale - startScale;
			bool wasCancelled = false;

			var stopwatch = new Stopwatch();
			stopwatch.Start();

			// Example: going from 0.01 to 1 over 2 s, the scale is 0.505 at 1000 ms. A duration of
			// zero or less skips the loop, and the scale is set straight to the target.
			while (stopwatch.ElapsedMilliseconds < durationInMilliseconds)
			{
				double percentDone = (double) stopwatch.ElapsedMilliseconds / durationInMilliseconds;
				animatedCircleScale = (float) (percentDone * scaleChange) + startScale;

				Invalidate();

				try
				{
					await Task.Delay(TimeSpan.FromMilliseconds(FrameTime), cancellationToken);
				}
				catch (TaskCanceledException)
				{
				}
				if (cancellationToken.IsCancellationRequested)
				{
					wasCancelled = true;
					break;
				}
			}

			stopwatch.Stop();

			// Set accurately to avoid inconsistencies between runs due to inaccurate timing
			if (!wasCancelled)
			{
				animatedCircleScale = targetScale;
				Invalidate();
			}
		}

		public float StimulationPercentDone
		{
			get => stimulationPercentDone;
			set
			{
				stimulationPercentDone = value;
				Invalidate();
			}
		}

		private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs skPaintSurfaceEventArgs)
		{
			var surface = skPaintSurfaceEventArgs.Surface;
			var canvas = surface.Canvas;
			var surfaceInfo = skPaintSurfaceEventArgs.Info;
			// Three quarters of half the shorter side, e.g. 112.5 for a 400x300 surface.
			float maximalCircleRadius = Math.Min(surfaceInfo.Height, surfaceInfo.Width) / 2f * 0.75f;

			void DrawStimulationCurrentCircle()
			{
				animatedCircle.StrokeWidth = surfaceInfo.Height * 0.00641f;
				if (animatedCircleScale > 0)
				{
					// Uses solidArch.StrokeWidth set by DrawStimulationTimeArch, which runs
					// earlier in the same paint whenever this is reached.
					var subjectCircleRadius = (maximalCircleRadius - solidArch.StrokeWidth) * animatedCircleScale;
					canvas.DrawCircle(surfaceInfo.Width / 2f, surfaceInfo.Height / 2f, subjectCircleRadius, animatedCircle);
				}
				else if (animatedCircleScale == 0f && !isRampingDown)
				{
					canvas.DrawCircle(surfaceInfo.Width / 2f, surfaceInfo.Height / 2f, maximalCircleRadius - solidArch.StrokeWidth, animatedCircle);
				}
			}

			float whiteBackgroundRadius;
			void DrawStimulationTimeBackground()
			{
				// No stroke width is set on whiteBackground, so this radius equals the maximal
				// radius.
				whiteBackgroundRadius = maximalCircleRadius - whiteBackground.StrokeWidth;
				canvas.DrawCircle(surfaceInfo.Width / 2f, surfaceInfo.Height / 2f, whiteBackgroundRadius, whiteBackground);
			}

			void DrawStimulationTimeArch()
			{
				solidArch.StrokeWidth = surfaceInfo.Height * 0.073f;

				// The bounds are inset by half the stroke, so the arc's stroke lies inside the
				// white disc.
				var archBounds = new SKRect(
					surfaceInfo.Width/2f - whiteBackgroundRadius + solidArch.StrokeWidth / 2,
					surfaceInfo.Height/2f - whiteBackgroundRadius + solidArch.StrokeWidth / 2,
					surfaceInfo.Width/2f + whiteBackgroundRadius - solidArch.StrokeWidth / 2,
					surfaceInfo.Height/2f + whiteBackgroundRadius - solidArch.StrokeWidth / 2);

				// It seems to crash when sweepAngle is 0, so let's have a minimum.
				var sweepAngle = Math.Max(0.5f, StimulationPercentDone / 100 * 356.5f);

				// Starts at 270 degrees, the top of the circle, and sweeps clockwise; e.g. 50%
				// gives 178.25 degrees.
				canvas.DrawArc(archBounds, 270, sweepAngle, false, solidArch);
			}

			void DrawTextInCircle()
			{
                if (textInCircle == null) return;
                textPaint.TextSize = surfaceInfo.Height * 0.115f;
				// Moving the baseline down by half the cap height centres capital letters
				// vertically.
				canvas.DrawText(textInCircle, surfaceInfo.Width / 2f, surfaceInfo.Height / 2f + textPaint.FontMetrics.CapHeight / 2, textPaint);
			}

			canvas.Clear(flowBlueSkColor);

			DrawStimulationTimeBackground();
			if (StimulationPercentDone > 0f)
				DrawStimulationTimeArch();

			// Text takes precedence; the animated circle is drawn only without text and with some
			// progress.
			if (textInCircle != null)
				DrawTextInCircle();
			else if (StimulationPercentDone > 0)
					DrawStimulationCurrentCircle();
		}

		private SKTypeface GetCharacterTypeFace(bool isBold)
		{
			return DependencyService.Get<IAssetHelper>().GetSkiaTypefaceFromAssetFont(isBold);
		}
	}
}
