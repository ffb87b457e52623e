/*
 * Holds the caption, two text lines and image name of one carousel slide, all defaulting to empty.
 */
namespace ElraVo.ViewModels
{
    public class ImageCarouselItemViewModel
    {
        public string Caption { get; set; } = "";
        public string Text1 { get; set; } = "";
        public string Text2 { get; set; } = "";
        public string Image { get; set; } = "";
    }
}
