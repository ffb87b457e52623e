/*
 * Frame whose content is defined in its XAML markup, which is compiled at build time.
 */
using ElraVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageCarouselItemView : Frame
    {
        public ImageCarouselItemView()
        {
            // Builds the children declared in the XAML; without it the frame stays empty.
            InitializeComponent();
        }
    }
}
