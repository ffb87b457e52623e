// Stand-in for FFImageLoading.Forms.Platform.CachedImageRenderer: CachedImage draws through a Forms Image, so there is nothing to set up.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }

        public static void InitImageViewHandler()
        {
        }
    }
}
