// Stand-in for FFImageLoading.Work.ImageInformation: the key and size of a loaded image.
namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        public string CacheKey { get; internal set; }

        public int CurrentWidth { get; internal set; }

        public int CurrentHeight { get; internal set; }

        public int OriginalWidth { get; internal set; }

        public int OriginalHeight { get; internal set; }
    }
}
