/*
 * Builds a XAML-compiled splash sub-page whose constructor loads its markup, then turns off the
 * native back button and the toolbar's menu and stimulation buttons.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.NetPromoterScore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetPromoterScoreSplashSubPage : BaseSubPage
    {
        public NetPromoterScoreSplashSubPage()
        {
            InitializeComponent();
            AllowNativeBackButton = false;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
        }
    }
}
