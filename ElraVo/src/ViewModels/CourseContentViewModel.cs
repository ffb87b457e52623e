/*
 * Builds the view model for one course card. Course fields are read live from the wrapped
 * CourseModel, while lock and completion state are copied once in the constructor. Construction
 * then picks the session after the last completed one and wraps every session in a
 * CourseContentSessionViewModel. It flags that session as next, so its row gets the play icon and
 * the bold title style.
 */
using System.Collections.Generic;
using System.Linq;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    public class CourseContentViewModel
    {
        public CourseModel Course { get; }
        
        public string Title => Course.Title ?? "";
        public string Description => Course.Description ?? "";
        public bool IsLocked { get; }
        public bool IsCompleted { get; }
        public bool IsDisabled { get; set; }
        /// <summary>
        /// IsDisabled is the only input that can change after construction, so it is the only one
        /// that can flip this value once the view model is built.
        /// </summary>
        public bool CanStart => !IsLocked && !IsCompleted && !IsDisabled;
        public string BackgroundImageUrl => Course.BackgroundImageUrl ?? "";
        public string BackgroundColor => '#' + Course.Color;

        /// <summary>
        /// Takes the session right after CompletedIndex. With five sessions and CompletedIndex 2 it
        /// returns Sessions[3]; with CompletedIndex 4 the index would be 5, so it returns null.
        /// </summary>
        public TreatmentProgramItemModel NextSession
        {
            get
            {
                if (Course.Sessions != null && Course.CompletedIndex + 1 < Course.Sessions.Count)
                {
                    return Course.Sessions[Course.CompletedIndex + 1];
                }
                
                return null;
            }
        }
        
        public List<CourseContentSessionViewModel> Sessions { get; set; } = new List<CourseContentSessionViewModel>();
        
        public CourseContentViewModel(CourseModel course)
        {
            Course = course;
            IsLocked = Course.Locked;
            IsCompleted = Course.IsCompleted;
            
            InitSessionViewModels();
        }

        private void InitSessionViewModels()
        {
            // Without sessions, the list stays the empty one from its initializer.
            if (Course.Sessions == null)
            {
                return;
            }
            TreatmentProgramItemModel nextSession = NextSession;
            Sessions = new List<CourseContentSessionViewModel>(Course.Sessions.Count);
            foreach (var session in Course.Sessions)
            {
                // Matching is by Id, so every session that shares the next session's Id is
                // flagged.
                bool isNext = nextSession != null && session.Id == nextSession.Id;
                Sessions.Add(new CourseContentSessionViewModel(session, isNext));
            }
        }
    }

    public class CourseContentSessionViewModel
    {
        public TreatmentProgramItemModel Session { get; }

        public ImageSource IndicatorIcon => IsNext ? "resource://ElraVo.Resources.play_rounded_white.svg" : "resource://ElraVo.Resources.circle_white.svg";
        public string Title => Session.Title;
        public ImageSource ChatSessionIcon => Session.Icon != null ? "resource://ElraVo.Resources.session_icon_" + Session.Icon + ".svg" : null;

        public Xamarin.Forms.Style TitleStyle => IsNext ? (Xamarin.Forms.Style)Application.Current.Resources["BoldTextLabelSmall"] : (Xamarin.Forms.Style)Application.Current.Resources["TextLabel"];
        
        public bool IsNext { get; }

        public CourseContentSessionViewModel(TreatmentProgramItemModel session, bool isNext)
        {
            IsNext = isNext;
            Session = session;
        }
       
    }
}
