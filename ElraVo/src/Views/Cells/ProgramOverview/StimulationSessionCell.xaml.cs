/*
 * A Xamarin.Forms content view whose layout is declared in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views.Cells.ProgramOverview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationSessionCell : ContentView
    {
		public StimulationSessionCell()
        {
			// Builds the controls declared in the XAML; without it the view stays empty.
			InitializeComponent();
        }
    }
}
