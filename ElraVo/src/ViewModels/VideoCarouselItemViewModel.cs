/*
 * Plain data for one video carousel entry; the positioning flag defaults to false.
 */
namespace ElraVo.ViewModels
{
    public class VideoCarouselItemViewModel
    {
        public string Caption { get; set; }
        public string Text { get; set; }
        public string Video { get; set; }
        public bool CameraAssistedHeadsetPositioning { get; set; } = false;
    }
}
