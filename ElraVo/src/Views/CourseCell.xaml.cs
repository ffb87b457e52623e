/*
 * Code-behind for a compiled-XAML content view with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseCell : ContentView
    {
        public CourseCell()
        {
            // Builds the XAML-declared elements, which do not exist until this runs.
            InitializeComponent();
        }
    }
}
