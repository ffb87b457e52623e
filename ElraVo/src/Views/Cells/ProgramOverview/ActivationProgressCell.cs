/*
 * Draws a progress bar by clipping its frame to a width proportional to the bound view model's
 * Progress, recomputed on every layout pass.
 */
using System;
namespace ElraVo.Views.Cells.ProgramOverview {
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ActivationProgressCell : global::Xamarin.Forms.ContentView {

        public ActivationProgressCell() {
            this.InitializeComponent();
        }
        
        protected override void LayoutChildren(double x, double y, double width, double height) {
            base.LayoutChildren(x, y, width, height);
            // Any other binding context leaves the clip and visibility unchanged.
            ElraVo.ViewModels.ActivationProgressViewModel viewModel = this.BindingContext as ElraVo.ViewModels.ActivationProgressViewModel;
            if ((viewModel != null)) {
                // Progress scales the frame width, so 0.25 on a 200-wide frame clips to 50.
                this.ProgressBarClipRect.Rect = new Xamarin.Forms.Rect(0, 0, (this.ProgressBarFrame.Width * viewModel.Progress), this.ProgressBarFrame.Height);
                // Zero or negative progress hides the frame entirely.
                this.ProgressBarFrame.IsVisible = (viewModel.Progress > float.Epsilon);
            }
        }
    }
}
