/*
 * Draws a toolbar progress indicator: a teal arc that grows clockwise from the top with
 * StimulationPercentDone, and a filled yellow circle whose radius follows the base class's
 * animated scale. Setting StimulationPercentDone redraws at once. StartAnimation cancels any
 * earlier run and animates the circle within 58% to 100% of its largest radius. Sizes are
 * multiplied by the device scaling factor, and paint colors come from application resources.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Utils;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ElraVo.Views.Animation
{
    public class ToolbarSimulationAnimation : StimulationAnimation
    {
        private readonly SKPaint solidArch;
        private readonly SKPaint animatedCircle;

        private readonly double scalingFactor = Device.info.ScalingFactor;
        private readonly double circlePadding;

        private float stimulationPercentDone;

        public bool IsInnerCircleVisible { get; set; }

        public float StimulationPercentDone
        {
            get => stimulationPercentDone;
            set
            {
                stimulationPercentDone = value;
                InvalidateSurface();
            }
        }

        public ToolbarSimulationAnimation()
        {
            // Keeps the circle inside the arc drawn near the edge.
            circlePadding = 5 * scalingFactor;

            solidArch = new()
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(((Color)Application.Current.Resources["FlowTealLightColor"]).ToHexString(true)),
                StrokeWidth = (float)(6 * scalingFactor),
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            };

            animatedCircle = new()
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse(((Color)Application.Current.Resources["FlowYellowLightColor"]).ToHexString(true)),
                StrokeWidth = (float)(1 * scalingFactor),
                IsAntialias = true
            };

            PaintSurface += OnPaintSurface;
        }

        private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs eventArgs)
        {
            var surface = eventArgs.Surface;
            var canvas = surface.Canvas;
            var surfaceInfo = eventArgs.Info;
            // E.g. a 100×80 surface with scaling factor 2 gives 80 / 2 − 10 = 30.
            var maximalCircleRadius = (float)(Math.Min(surfaceInfo.Height, surfaceInfo.Width) / 2f - circlePadding);

            void DrawStimulationCurrentCircle()
            {
                // A scale of zero or less draws no circle.
                if (AnimatedCircleScale > 0)
                {
                    var currentCircleRadius = maximalCircleRadius * AnimatedCircleScale;
                    canvas.DrawCircle(surfaceInfo.Width / 2f, surfaceInfo.Height / 2f, currentCircleRadius,
                        animatedCircle);
                }
            }

            void DrawStimulationTimeArch()
            {
                var archPadding = 3 * scalingFactor;
                var rect = surfaceInfo.Rect;
                // Shrinks the surface rectangle inward on every side, truncating the padding to
                // whole pixels.
                rect.Bottom -= ((int)archPadding);
                rect.Top += (int)archPadding;
                rect.Left += (int)archPadding;
                rect.Right -= (int)archPadding;

                using var path = new SKPath();
                // 50% sweeps 178.25°, and 100% sweeps 356.5°, short of a full circle. The 0.5°
                // minimum still shows a dot at 0%. Values above 100 are not clamped.
                var sweepAngle = Math.Max(0.5f, StimulationPercentDone / 100 * 356.5f);
                // In Skia, 270° points straight up, and positive sweeps run clockwise.
                path.AddArc(rect, 270, sweepAngle);
                canvas.DrawPath(path, solidArch);
            }

            canvas.Clear();
            DrawStimulationCurrentCircle();
            // The arc is drawn after the circle, so it paints on top.
            DrawStimulationTimeArch();
        }

        public async Task StartAnimation(bool isScalingUp, double animationDuration, float startScale)
        {
            StopAnimation();
            // Maps startScale from 0–1 onto 0.58–1, e.g. 0.5 gives 0.79. Scaling down always ends
            // at 0.58.
            var startScaleToDraw = 0.58f + 0.42000002f * startScale;
            var endScaleToDraw = isScalingUp ? 1f : 0.58f;
            await RunScaleAnimation(animationDuration, startScaleToDraw, endScaleToDraw);
        }
    }
}
