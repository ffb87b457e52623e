/*
 * Code-behind for a compiled XAML view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views.Cells.ProgramOverview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionCell : ContentView
    {
        public SessionCell()
        {
            // Builds the XAML-declared controls; named elements are unset before this.
            InitializeComponent();
        }
    }
}
