using ElraVo.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages {

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class StimulationScheduleSubPage : BaseSubPage
    {
    }
}
