/*
 * Draws, on a SkiaSharp surface, a solid green outer circle, an optional dashed inner circle at
 * half its radius, and a filled yellow circle sized by AnimatedCircleScale from the base class.
 * The constructor builds the three paints and subscribes the paint handler, which clears and
 * redraws all circles on each paint. StartAnimation stops any running animation, then animates the
 * scale from startScale toward 1 or 0.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Utils;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ElraVo.Views.Animation {
    public class CurrentRampAnimation : StimulationAnimation {
        private readonly SKPaint solidStaticCircle;
        private readonly SKPaint dashedStaticCircle;
        private readonly SKPaint animatedCircle;

        private readonly double circlePadding;

        public bool IsInnerCircleVisible { get; set; } = false;

        public CurrentRampAnimation() {
            // Both colors come from application resources, so each key must exist and hold a Color
            // or the cast throws.
            var colorGreen = SKColor.Parse (((Color)Application.Current.Resources["FlowGreenLightColor"]).ToHexString (true));
            var colorYellow = SKColor.Parse (((Color)Application.Current.Resources ["FlowYellowLightColor"]).ToHexString (true));

            var screenResolutionScale = Device.info.ScalingFactor;
            // Padding scales with device density so the outer stroke is not clipped at the surface
            // edge.
            circlePadding = 3 * screenResolutionScale;

            solidStaticCircle = new SKPaint {
                Style = SKPaintStyle.Stroke,
                Color = colorGreen,
                StrokeWidth = (float)(1f * screenResolutionScale),
                IsAntialias = true,
            };

            dashedStaticCircle = new SKPaint {
                Style = SKPaintStyle.Stroke,
                Color = colorGreen,
                StrokeWidth = (float)(1 * screenResolutionScale),
                PathEffect = SKPathEffect.CreateDash (new float[] { (float)(5 * screenResolutionScale), (float)(3 * screenResolutionScale) }, 1f),
                IsAntialias = true,
            };

            animatedCircle = new SKPaint {
                Style = SKPaintStyle.Fill,
                Color = colorYellow,
                StrokeWidth = (float)(1 * screenResolutionScale),
                IsAntialias = true,
            };

            PaintSurface += OnPaintSurface;
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs eventArgs) {
            var surface = eventArgs.Surface;
            var canvas = surface.Canvas;
            var info = eventArgs.Info;

            // For a 300x200 surface and scale factor 2, padding is 6, so the radius is 200/2 - 6 =
            // 94.
            var maximalCircleRadius = (float)(Math.Min(info.Height, info.Width) / 2f - circlePadding);

            void DrawStaticCircles() {
                canvas.DrawCircle(info.Width / 2f, info.Height / 2f, maximalCircleRadius, solidStaticCircle);
                if (IsInnerCircleVisible) {
                    canvas.DrawCircle (info.Width / 2f, info.Height / 2f, maximalCircleRadius / 2f, dashedStaticCircle);
                }
            }

            void DrawAnimatedCircle() {
                // A scale of 0 draws nothing; a scale of 0.5 with a radius of 94 gives 47.
                if (AnimatedCircleScale > 0) {
                    var circleRadius = maximalCircleRadius * AnimatedCircleScale;
                    canvas.DrawCircle (info.Width / 2f, info.Height / 2f, circleRadius, animatedCircle);
                }
            }

            // The static circles are drawn before the filled circle, so the fill paints over them.
            canvas.Clear ();
            DrawStaticCircles ();
            DrawAnimatedCircle ();
        }

        public async Task StartAnimation(bool isScalingUp, double animationDuration, float startScale) {
            // Stopping first keeps a running animation from competing with the new one.
            StopAnimation ();
            var endScale = isScalingUp ? 1f : 0;
            await RunScaleAnimation (animationDuration, startScale, endScale);
        }
    }
}
