// Stand-in for SkiaSharp.Views.Forms.SKCanvasView: paints on an in-memory SKSurface of the view's size.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // Painted at once; before the first layout the size requested stands for the size.
        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)(Width > 0 ? Width : WidthRequest), (int)(Height > 0 ? Height : HeightRequest));
            if (info.Width <= 0 || info.Height <= 0)
                return;
            using (SKSurface surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
