/*
 * Builds a XAML-compiled sub page whose constructor loads its markup, then turns off the native
 * back button and the toolbar's menu and stimulation buttons.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Madrs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsDoneSplashSubPage : BaseSubPage
    {
        public MadrsDoneSplashSubPage()
        {
            InitializeComponent();
            this.AllowNativeBackButton = false;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
        }
    }
}
