/*
 * Grid that stands in for a course row, with no logic beyond loading its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseRowPlaceholder : Grid
    {
        public CourseRowPlaceholder()
        {
            InitializeComponent();
        }
    }
}
