/*
 * Animates a protected scale value linearly over time on a SkiaSharp canvas view and redraws the
 * surface on each frame. RunScaleAnimation updates AnimatedCircleScale about every 33 ms, and
 * subclasses read that field while painting. StopAnimation cancels the token source created by the
 * most recent run, and each new run replaces it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp.Views.Forms;

namespace ElraVo.Views.Animation
{
    public abstract class StimulationAnimation : SKCanvasView
    {
        /// <summary>
        /// Delay between frames in milliseconds, about 30 frames per second.
        /// </summary>
        private const float FrameTime = 33.333332f;

        private CancellationTokenSource? animationCancellationTokenSource;

        protected float AnimatedCircleScale;

        protected void StopAnimation()
        {
            animationCancellationTokenSource?.Cancel();
        }

        protected async Task RunScaleAnimation(double animationDuration, float startScale, float targetScale)
        {
            animationCancellationTokenSource = new();
            var cancellationToken = animationCancellationTokenSource.Token;
            AnimatedCircleScale = startScale;
            var durationInMilliseconds = animationDuration * 1000;
            var scaleChange = targetScale - startScale;
            var wasCancelled = false;
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            while (stopwatch.ElapsedMilliseconds < durationInMilliseconds)
            {
                // Ratio grows from 0 toward 1; e.g. a 2 s run at 500 ms gives 0.25, so from 0.58
                // to 1 the scale is 0.58 + 0.25 × 0.42 = 0.685.
                var passedTimeRatio = stopwatch.ElapsedMilliseconds / durationInMilliseconds;
                AnimatedCircleScale = (float)(passedTimeRatio * scaleChange) + startScale;
                InvalidateSurface();

                try
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(FrameTime), cancellationToken);
                }
                catch (TaskCanceledException)
                {
                }

                // Cancellation is checked after the delay, so a cancelled run leaves the scale
                // where it stopped.
                if (cancellationToken.IsCancellationRequested)
                {
                    wasCancelled = true;
                    break;
                }
            }

            stopwatch.Stop();

            // The loop ends before the ratio reaches 1, so only a completed run snaps to the exact
            // target.
            if (!wasCancelled)
            {
                AnimatedCircleScale = targetScale;
                InvalidateSurface();
            }
        }
    }
}
