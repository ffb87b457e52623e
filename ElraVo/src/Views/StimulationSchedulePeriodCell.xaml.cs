/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationSchedulePeriodCell : ContentView
    {
        public StimulationSchedulePeriodCell()
        {
            // Builds the elements declared in the XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
