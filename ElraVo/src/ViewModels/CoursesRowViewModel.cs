
/*
 * Pairs up to two course cells into one grid row and presents their gray-out state as a single
 * value.
 */
namespace ElraVo.ViewModels
{
    public class CoursesRowViewModel : BaseProgramOverviewViewModel
    {
        public CourseCellViewModel LeftCourse { get; }
        public CourseCellViewModel RightCourse { get; }

        /// <summary>
        /// Reads as grayed out only when every present cell is; setting it writes the same value to
        /// both cells.
        /// </summary>
        public override bool IsGrayedOut
        {
            get
            {
                if (RightCourse == null)
                {
                    return LeftCourse.IsGrayedOut;
                }
                else
                {
                    return LeftCourse.IsGrayedOut && RightCourse.IsGrayedOut;
                }
            }
            set
            {
                LeftCourse.IsGrayedOut = value;
                if (RightCourse != null)
                {
                    RightCourse.IsGrayedOut = value;
                }
            }
        }


        /// <summary>
        /// Passing no second cell leaves RightCourse null, which gives a one-cell row.
        /// </summary>
        public CoursesRowViewModel(CourseCellViewModel course1, CourseCellViewModel course2 = null)
        {
            LeftCourse = course1;
            if (course2 != null)
            {
                RightCourse = course2;
            }
        }
    }
    
    public class CoursesRowPlaceholderViewModel : BaseProgramOverviewViewModel
    {
    }
}
