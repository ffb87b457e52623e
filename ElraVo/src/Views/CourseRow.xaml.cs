/*
 * Shows one row of two course cells: when the binding context becomes a CoursesRowViewModel, the
 * left cell gets its left course, and the right cell gets its right course or is hidden when that
 * is null; any other context leaves both cells unchanged.
 */
using ElraVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseRow : Grid
    {
        public CourseRow()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            if (this.BindingContext is CoursesRowViewModel)
            {
                var row = this.BindingContext as CoursesRowViewModel;
                LeftCourseCell.BindingContext = row?.LeftCourse;
                
                if (row?.RightCourse != null)
                {
                    RightCourseCell.BindingContext = row.RightCourse;
                    RightCourseCell.IsVisible = true;
                }
                else
                {
                    // Only visibility changes here, so the hidden cell keeps whatever binding
                    // context it had before.
                    RightCourseCell.IsVisible = false;
                }
            }
        }
    }
}
