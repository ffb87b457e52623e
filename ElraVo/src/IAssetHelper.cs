using SkiaSharp;

namespace ElraVo
{
    /// <summary>
    /// The app's fonts for Skia drawing, implemented by each platform project.
    /// </summary>
    public interface IAssetHelper
    {
        SKTypeface GetSkiaTypefaceFromAssetFont(bool isBold);
    }
}
