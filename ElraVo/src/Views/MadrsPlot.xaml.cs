/*
 * A content view whose layout is compiled from XAML, and each instance holds its own graph view
 * model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LiveChartsCore.Kernel;
using ElraVo.ViewModels;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsPlot : ContentView
    {
        MadrsGraphViewModel viewModel = new MadrsGraphViewModel();
        public MadrsPlot()
        {
            // Builds the elements declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
