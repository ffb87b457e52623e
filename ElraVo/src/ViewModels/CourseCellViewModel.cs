using System;
using System.Windows.Input;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// One course tile of the overview. Tapping it raises Clicked with the tile as sender; the bar
    /// along its bottom shows how many of the course's sessions are done.
    /// </summary>
    public class CourseCellViewModel
    {
        public event EventHandler Clicked;

        public CourseModel Course { get; }

        public bool IsGrayedOut { get; set; }

        public ICommand ClickedCommand { get; }

        public string BackgroundUrl => Course.ThumbnailImageUrl ?? "";

        /// <summary>
        /// The course colour arrives without '#'; the bar uses a darker and a lighter shade of it.
        /// </summary>
        public Color Color => Color.FromHex(Course.Color ?? "");

        public Color DarkerColor => Color.AddLuminosity(-0.1);

        public Color LighterColor => Color.AddLuminosity(0.1);

        public string CourseTitle => Course.Title ?? "";

        public bool IsCompleted => Course.IsCompleted;

        public bool IsLocked => Course.Locked;

        public bool HasStatusIcon => IsCompleted || IsLocked;

        /// <summary>
        /// Proportional bounds of the done part of the bar; e.g. 2 of 5 sessions done gives a width
        /// of 0.4.
        /// </summary>
        public Rectangle ProgressRectangle
        {
            get
            {
                var sessionCount = Course.Sessions?.Count ?? 0;
                var progress = sessionCount > 0 ? Math.Min(1d, (Course.CompletedIndex + 1) / (double)sessionCount) : 0;
                return new Rectangle(0, 0, progress, 1);
            }
        }

        public CourseCellViewModel(CourseModel course)
        {
            Course = course;
            ClickedCommand = new Command(() => Clicked?.Invoke(this, EventArgs.Empty));
        }
    }
}
