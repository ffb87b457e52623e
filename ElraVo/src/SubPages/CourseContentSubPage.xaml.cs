/*
 * Shows a course's content with a start button that appears only when the bound view model has a
 * next session. Clicking it creates that session's sub page, presents it in the parent container
 * and then removes this page.
 */
using System;
using ElraVo.Models;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseContentSubPage : BaseSubPage
    {
        /// <summary>
        /// Cached when the binding context changes so the click handler reads the same view model;
        /// it is null if the context is of another type.
        /// </summary>
        CourseContentViewModel courseContentViewModel;

        public CourseContentSubPage()
        {
            InitializeComponent();
            this.ShowToolbarBackButton = true;
        }

        protected override void OnBindingContextChanged()
        {
            courseContentViewModel = (this.BindingContext as CourseContentViewModel);
            // A missing view model or session hides the button.
            this.StartButton.IsVisible = courseContentViewModel?.NextSession != null;
            if (this.StartButton.IsVisible)
            {
                this.StartButton.HasActivityIndicator = true;
            }
            base.OnBindingContextChanged();
        }

        async void StartButton_Clicked(object sender, EventArgs e)
        {
            this.StartButton.IsActivityIndicatorVisible = true;
            
            TreatmentProgramItemModel nextSession = courseContentViewModel?.NextSession;
            if (nextSession == null) return;
            
            BaseSubPage sessionSubPage = await SessionFactory.CreateSubPage(nextSession.Id, nextSession.Type);
            if (sessionSubPage != null && ParentContainer != null)
            {
                await ParentContainer.PresentSubPage(sessionSubPage, SubPageTransition.SlideHorizontal);
                // Runs only after a session page was created and presented; otherwise this page
                // stays.
                RemoveFromParentContainer();
            }

            // Clears the indicator whether or not navigation happened.
            if (this.StartButton != null)
            {
                this.StartButton.IsActivityIndicatorVisible = false;
            }
        }
    }
}
