/*
 * Code-behind for a content view whose XAML is compiled at build time and which only loads that
 * markup.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.ViewModels;

namespace ElraVo.Views.Cells.ProgramOverview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramOverviewWebBrowsingCell : ContentView
    {
        public ProgramOverviewWebBrowsingCell()
        {
            // Builds the elements declared in the paired XAML, so named elements are unset until
            // this call.
            InitializeComponent();
        }
    }
}
